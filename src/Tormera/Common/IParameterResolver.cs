namespace Tormera.Common
{
    /// <summary>
    /// Supplies named values, such as a task's settings, to whoever asks by name.
    /// </summary>
    public interface IParameterResolver
    {
        /// <summary>
        /// Null when the name is not known.
        /// </summary>
        object GetValue(string parameterName);

        TType GetValue<TType>(string parameterName);
    }

    /// <summary>
    /// A resolver whose values can also be stored back, for example a download watermark.
    /// </summary>
    public interface IContext : IParameterResolver
    {
        void SetValue(string parameterName, object theValue);
    }
}
