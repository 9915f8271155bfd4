namespace PeldaRia.Utils.Units
{
    public enum UnitSystem
    {
        /// <summary>
        /// Si shares Metric's value 0, so a switch cannot list both as separate cases.
        /// </summary>
        Metric,
        English,

        /// <summary>The metric system under its other name.</summary>
        Si = Metric,
    }
}
