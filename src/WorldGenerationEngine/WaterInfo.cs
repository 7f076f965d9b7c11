namespace WorldGenerationEngine
{
    /// <summary>A water source: its position and the rectangle of world units it fills.</summary>
    public class WaterInfo
    {
        public Vector3i pos;

        public int minX;

        public int minZ;

        public int maxX;

        public int maxZ;
    }
}
