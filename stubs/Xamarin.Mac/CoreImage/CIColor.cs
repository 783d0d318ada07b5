// Stand-in for the macOS CoreImage framework: present so that its namespace resolves; no image processing here.
namespace CoreImage
{
    public class CIColor
    {
    }
}
