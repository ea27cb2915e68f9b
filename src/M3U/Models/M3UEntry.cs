/*
 * One playable row of a list: a channel, film, series, episode or category, from a playlist file
 * or a portal. The values that a bound row shows raise PropertyChanged, since some (the logo) are
 * set after the row is in its list.
 */
using System.Windows;
using System.Windows.Media;
using belreren.Notify;

// ReSharper disable CheckNamespace

namespace belreren.M3U.Models;

public class M3UEntry : NotifyPropertyBase
{
    private string _title;
    private double _logoSize;
    private ImageSource _logo;
    // Kept as an int, so that the class loads where WPF does not (the tests on Linux).
    private int _logoVisible;
    private bool _isFavorite;

    public int Index { get; set; }

    public string Title
    {
        get => _title;
        set
        {
            _title = value;
            OnPropertyRaised(nameof(Title));
        }
    }

    public string Url { get; set; }

    public string LogoUrl { get; set; }

    public double LogoSize
    {
        get => _logoSize;
        set
        {
            _logoSize = value;
            OnPropertyRaised(nameof(LogoSize));
        }
    }

    public ImageSource Logo
    {
        get => _logo;
        set
        {
            _logo = value;
            OnPropertyRaised(nameof(Logo));
        }
    }

    public Visibility LogoVisible
    {
        get => (Visibility)_logoVisible;
        set
        {
            _logoVisible = (int)value;
            OnPropertyRaised(nameof(LogoVisible));
        }
    }

    public bool IsFavorite
    {
        get => _isFavorite;
        set
        {
            _isFavorite = value;
            OnPropertyRaised(nameof(IsFavorite));
        }
    }

    public string Id { get; set; }

    public string CatId { get; set; }

    /// <summary>
    /// The group-title written to the favourites file.
    /// </summary>
    public string Category { get; set; }

    public object Series { get; set; }

    /// <summary>
    /// The path segment of an Xtream stream address ("live", "movie", "series").
    /// </summary>
    public string StreamType { get; set; }

    public string Description { get; set; }

    public int UseHttpTmpLink { get; set; }

    public UrlTypeEnum UrlType { get; set; }

    public string BaseUrl { get; set; }

    public int DirId { get; set; }

    public int InpointToSec { get; set; }

    public int OutpointToSec { get; set; }

    public string Cmd { get; set; }

    public int UserStopMode { get; set; }

    public int LineEntryGroupId { get; set; }
}
