namespace Scales
{
    /// <summary>
    /// В этом классе содержаться структуры данных.
    /// </summary>
    public class DATA
    {
        /// <summary>
        /// Status - статус весов:
        /// St - вес годен(0);
        /// Un - стабилизируется(1);
        /// Over - перегруз(2);
        /// Unknown - неизвестно(3)
        /// </summary>
        public enum Status : int
        {
            /// <summary>
            /// Values are fixed numbers that callers may store or compare as int, so the order must
            /// stay.
            /// </summary>
            St = 0, Un = 1, Over = 2, Unknown = 3
        }

        /// <summary>
        /// перечень разных значений (килограммы, унции, граммы, футы)
        /// </summary>
        public enum Unit : int
        {
            Kg = 0, g = 1, ft = 2, oz = 3, Unknown = 4
        }
        /// <summary>
        /// структура предоставляет информацию о статусе, единице измерения и весе
        /// </summary>
        public struct out_data
        {
            /// <summary>
            /// Set from the first 6 characters of a reply, the unit from the last 6.
            /// </summary>
            public Status status;
            public Unit unit;
            public float weight;
        }
    }
}
