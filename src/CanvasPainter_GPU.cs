/// <summary>
/// The painter that draws brush stamps on the graphics card into a tile's render textures. This
/// host has no graphics card: nothing creates it, the CPU painter paints the pixels, and a tile
/// handed to OnRender is left as the CPU made it.
/// </summary>
public class CanvasPainter_GPU : CanvasPainter
{
    public void OnRender(TextureTile tile)
    {
    }
}
