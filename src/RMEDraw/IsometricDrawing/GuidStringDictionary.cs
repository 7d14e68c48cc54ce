namespace RMEDraw.IsometricDrawing
{
    /// <summary>
    /// The project's hidden string table, which this source does not hold. Each id stands for a
    /// placeholder made from it ("str" and the id), never empty; nothing is decoded.
    /// </summary>
    public static class GuidStringDictionary
    {
        public static string GetString(int id)
        {
            return "str" + id;
        }
    }
}
