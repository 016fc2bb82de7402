namespace Tormera.Data
{
    /// <summary>
    /// A named value for a query.
    /// </summary>
    public class QueryParameter
    {
        public QueryParameter(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; private set; }

        public object Value { get; private set; }
    }
}
