namespace Tormera.Devices.DataCollection.ADR.Setup
{
    /// <summary>
    /// The objects under the trigger and scheduled time change settings.
    /// </summary>
    public enum TriggerIdentifier
    {
        /// <summary>The slots of scheduled time changes.</summary>
        NextDateTimeTriggerData = 1,
    }
}
