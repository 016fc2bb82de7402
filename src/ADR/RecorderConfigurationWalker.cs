/*
 * Walks the recorder part of an ADR setup as configuration steps wrapped under
 * SetupFileBaseIdentifier.RecorderSettings, starting from EventRecordTimeout. Each next key comes
 * from the second level of the previous step's id. Standard processing for AnalogLowPortValue1 is
 * replaced by a step produced by JumpToStep(AnalogScalingFactor1).
 */
using Tormera.Devices.DataCollection.ADR.Setup;

namespace Tormera.Devices.DataCollection.ADR
{
    class RecorderConfigurationWalker : AdrConfigurationWalkerBase<RecorderSettings, RecorderSettingsIdentifier>
    {
        public RecorderConfigurationWalker(RecorderSettings details) : base(details)
        {
            OverrideStandardProcessingFor(RecorderSettingsIdentifier.AnalogLowPortValue1, SetNextStepToAnalogToDigitalScalingFactors);
        }

        protected internal override RecorderSettingsIdentifier GetFirstKey()
        {
            return RecorderSettingsIdentifier.EventRecordTimeout;
        }

        protected internal override IAdrObject GetObjectId(RecorderSettingsIdentifier key, AdrByteArray data)
        {
            IAdrObject keyAndValue = new AdrObjectId<RecorderSettingsIdentifier>(key, data);
            return new AdrObjectId<SetupFileBaseIdentifier>(SetupFileBaseIdentifier.RecorderSettings, keyAndValue);
        }

        protected internal override RecorderSettingsIdentifier GetKeyFromPreviousStep(AdrConfigurationStep previousStep)
        {
            return GetSecondLevelKeyFromPreviousStep<SetupFileBaseIdentifier>(previousStep);
        }

        /// <summary>
        /// The previous step is not consulted; the result is always the AnalogScalingFactor1 step.
        /// </summary>
        private IAdrConfigurationStep SetNextStepToAnalogToDigitalScalingFactors(AdrConfigurationStep previousStep)
        {
            return JumpToStep(RecorderSettingsIdentifier.AnalogScalingFactor1);
        }
    }
}
