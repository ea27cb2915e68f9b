// Stand-in for the themed message box of the theme library libthemes (libthemes.Controls.Windows),
// which is not part of this program's source. src/ names it only as the target of a using alias and
// calls none of its members, so it has none.
namespace libthemes.Controls.Windows
{
    public static class MessageBox
    {
    }
}
