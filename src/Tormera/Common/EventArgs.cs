namespace Tormera.Common
{
    /// <summary>
    /// Event arguments carrying a single value.
    /// </summary>
    public class EventArgs<T> : System.EventArgs
    {
        public EventArgs(T value)
        {
            Value = value;
        }

        public T Value { get; private set; }
    }

    public static class GenericEventArgs
    {
        /// <summary>
        /// Lets the value's type be inferred: GenericEventArgs.CreateFrom(3) gives EventArgs&lt;int&gt;.
        /// </summary>
        public static EventArgs<T> CreateFrom<T>(T value)
        {
            return new EventArgs<T>(value);
        }
    }
}
