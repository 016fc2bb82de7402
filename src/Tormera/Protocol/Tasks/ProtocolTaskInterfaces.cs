using Tormera.Common;

namespace Tormera.Protocol.Tasks
{
    /// <summary>
    /// PingResult is true when the device answered as a device of its kind.
    /// </summary>
    public interface IPingTask : ITormeraCommand
    {
        bool PingResult { get; }
    }

    /// <summary>
    /// Reads the device's configuration; Settings holds it once the task has completed.
    /// </summary>
    public interface IGetConfiguration : ITormeraCommand, IProgressProvider
    {
        object Settings { get; }
    }

    /// <summary>
    /// Writes Settings to the device, and with ActivateAfterSending has it put them into use.
    /// </summary>
    public interface ISendConfiguration : ITormeraCommand, IProgressProvider
    {
        object Settings { get; set; }
        bool ActivateAfterSending { get; set; }
    }
}
