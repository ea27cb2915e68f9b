// Namespaces that the page's using directives name and that hold nothing the page uses.
// ReSharper disable CheckNamespace
// ReSharper disable EmptyNamespace

namespace belreren.Controls.Audios { }
namespace belreren.Epg.Helpers { }
namespace belreren.Epg.Models { }
namespace belreren.Models { }
namespace belreren.ThirdPart { }
namespace belreren.Enums { }
namespace belreren.Services { }
namespace belreren.Themes { }
namespace belreren.ViewModels { }
namespace belreren.Pages.Dialogs { }
namespace belreren.M3U.Stalker.Entities { }
namespace belreren.M3U.VideoLibrary { }
