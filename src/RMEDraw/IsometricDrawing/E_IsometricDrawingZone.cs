/*
 * Defines three zone choices for isometric drawing, with values 0–2.
 */
namespace RMEDraw.IsometricDrawing
{
    public enum E_IsometricDrawingZone
    {
        /// <summary>
        /// AllSys is 0, so it is the default value.
        /// </summary>
        AllSys,
        Level,
        SelectPart,
    }
}
