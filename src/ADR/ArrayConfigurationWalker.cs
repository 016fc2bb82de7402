/*
 * Walks the array part of an ADR setup as a sequence of configuration steps, starting at
 * ArrayInformation. Each key is wrapped under SetupFileBaseIdentifier.ArraySettings. The next key
 * comes from the second level of the previous step's id. ArraySensorIdMapping is handled by
 * GetSensorToArrayMapping, which yields one step per array number.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using Tormera.Devices.DataCollection.ADR.Setup;

namespace Tormera.Devices.DataCollection.ADR
{
    internal class ArrayConfigurationWalker : AdrConfigurationWalkerBase<ArraySettings, ArraySettingsIdentifier>
    {
        public ArrayConfigurationWalker(ArraySettings collectionObject) : base(collectionObject)
        {
            OverrideStandardProcessingFor(ArraySettingsIdentifier.ArraySensorIdMapping, GetSensorToArrayMapping);
        }

        protected internal override ArraySettingsIdentifier GetFirstKey()
        {
            return ArraySettingsIdentifier.ArrayInformation;
        }

        protected internal override IAdrObject GetObjectId(ArraySettingsIdentifier key, AdrByteArray data)
        {
            IAdrObject keyAndValue = new AdrObjectId<ArraySettingsIdentifier>(key, data);
            return new AdrObjectId<SetupFileBaseIdentifier>(SetupFileBaseIdentifier.ArraySettings, keyAndValue);
        }

        protected internal override ArraySettingsIdentifier GetKeyFromPreviousStep(AdrConfigurationStep previousStep)
        {
            return GetSecondLevelKeyFromPreviousStep<SetupFileBaseIdentifier>(previousStep);
        }

        /// <summary>
        /// Any previous step outside the mapping starts at array 1. After a mapping step such as
        /// "ArraySettings.ArraySensorIdMapping.2", the text after the last dot is parsed and
        /// incremented to 3. Returning null once the number passes ActiveArrayCount ends the
        /// mapping steps.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Don't know when the indices run out.")]
        private IAdrConfigurationStep GetSensorToArrayMapping(AdrConfigurationStep previousStep)
        {
            Int32 array = 1;
            if (previousStep.ObjectId.GetId().StartsWith("ArraySettings.ArraySensorIdMapping."))
            {
                var previousArrayId = previousStep.ObjectId.GetId().Split('.').Last();
                array = Int32.Parse(previousArrayId, CultureInfo.InvariantCulture) + 1;
                if (array > CollectionObject.ActiveArrayCount)  return null;
            }
            var table = CollectionObject.ArraySensorMappingTable[array];
            var step = new AdrConfigurationStep { Object = table };
            // The id nests as ArraySettings, then ArraySensorIdMapping, then the array number with
            // the step's data, which is one level deeper than the ids built by GetObjectId.
            IAdrObject valueAndKey = new AdrObjectId<Int32>(array, step.Data);
            IAdrObject idAndKeyAndValue = new AdrObjectId<ArraySettingsIdentifier>(ArraySettingsIdentifier.ArraySensorIdMapping, valueAndKey);
            step.ObjectId = new AdrObjectId<SetupFileBaseIdentifier>(SetupFileBaseIdentifier.ArraySettings, idAndKeyAndValue);
            return step;
        }
    }
}
