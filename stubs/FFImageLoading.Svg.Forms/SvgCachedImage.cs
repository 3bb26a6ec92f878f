// Stand-in for FFImageLoading.Svg.Forms: an SVG picture shown like any CachedImage.
using FFImageLoading.Forms;

namespace FFImageLoading.Svg.Forms
{
    public class SvgCachedImage : CachedImage
    {
    }
}
