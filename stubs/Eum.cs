// Stand-in for the EUM part of the maker's LANNOLOR.Generic.MikeZero library: the items, units and
// quantities that the engine names.
namespace LANNOLOR.Generic.MikeZero
{
    public enum eumItem
    {
        eumIItemUndefined,
        eumIWaterLevel,
        eumIWaterDepth,
        eumISurfaceElevation,
        eumIFlowVelocity,
        eumICurrentSpeed,
        eumIuVelocity,
        eumIvVelocity,
        eumITime
    }

    public enum eumUnit
    {
        eumUUnitUndefined,
        eumUsec,
        eumUhour
    }

    public class eumQuantity
    {
        public eumQuantity(eumItem item, eumUnit unit)
        {
            Item = item;
            Unit = unit;
        }

        public eumItem Item { get; private set; }

        public eumUnit Unit { get; private set; }

        public static eumQuantity UnDefined
        {
            get { return new eumQuantity(eumItem.eumIItemUndefined, eumUnit.eumUUnitUndefined); }
        }
    }
}
