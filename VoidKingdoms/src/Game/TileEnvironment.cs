/*
 * Plain per-tile climate values with no logic; each GridTile creates and owns one.
 */
namespace VoidKingdoms.Game
{
    public class TileEnvironment
    {
        public float Elevation;
        public float Temperature;
        public float Precipitation;
        public float Slope;
        
        public float AirflowLateral;
        public float AirflowLongitudinal;
    }
}
