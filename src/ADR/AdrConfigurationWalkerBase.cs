using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Tormera.Devices.DataCollection.ADR.Setup;

namespace Tormera.Devices.DataCollection.ADR
{
    /// <summary>
    /// Walks the configuration objects of one enum in ascending numeric order. Individual keys can
    /// be replaced with custom handlers, and the walk ends once the next key exceeds the largest
    /// enum value.
    /// </summary>
    abstract class AdrConfigurationWalkerBase<TObject, TEnum> where TObject : SetupObjectCollection<TEnum>
    {
        /// <summary>
        /// name of current processing step (used for status message for overriden steps)
        /// </summary>
        protected string StepName { get; set; }
        
        protected AdrConfigurationWalkerBase(TObject details)
        {
            _logger = log4net.LogManager.GetLogger(String.Format("ConfigurationWalker<{0}>", typeof(TEnum).Name));
            CollectionObject = details;
            // Max is computed once here. If TEnum is not an enum it stays 0, and every standard
            // next step then returns null.
            if (typeof(TEnum).IsEnum) Max = System.Convert.ToInt32(typeof(TEnum).GetEnumValues().OfType<TEnum>().Max()); 
        }

        /// <summary>
        /// Holds overrides of the standard walking order.
        /// </summary>
        /// <remarks>
        /// Keys: the enumeration (step) in the sequence that is to be overriden.
        /// Values: function to fetch & initialize the overriden step.
        /// </remarks>
        private readonly Dictionary<TEnum, Func<AdrConfigurationStep, IAdrConfigurationStep>> _nextStepOverride = new Dictionary<TEnum, Func<AdrConfigurationStep, IAdrConfigurationStep>>();

        private readonly log4net.ILog _logger;

        /// <summary>
        /// key of the first step in the walk - to be implemented by concrete class
        /// </summary>
        protected internal abstract TEnum GetFirstKey();

        /// <summary>
        /// update ObjectId (storage for serialization) and return relevant object - to be implemented by concrete class
        /// </summary>
        protected internal abstract IAdrObject GetObjectId(TEnum key, AdrByteArray data);

        /// <summary>
        /// extracts  second-level object id out of first-level object id in ObjectId - to be implemented by concrete class
        /// </summary>
        protected internal abstract TEnum GetKeyFromPreviousStep(AdrConfigurationStep previousStep);
 
        protected TObject CollectionObject { get; private set; }

        //evaluated once in c-tor (max possible id of next step - needed for knowing when walk is complete)
        private int Max { get; set; }

        public IAdrConfigurationStep GetNextConfigurationStep(IAdrConfigurationStep currentStep = null)
        {
            // A null current step starts the walk; anything else continues from that step.
            return currentStep == null ? GetFirstStep() : GetNextStep(currentStep as AdrConfigurationStep);
        }

        private IAdrConfigurationStep GetFirstStep()
        {
            var nextStep = new AdrConfigurationStep();
            TEnum id = GetFirstKey();
            nextStep.ObjectId = GetObjectId(id, nextStep.Data);
            nextStep.Object = CollectionObject[id];
            nextStep.Name = StepName;
            nextStep.StepsCompleted = 0;
            nextStep.StepsInProcess = Max;
            return nextStep;
        }

        /// <summary>
        /// Return the next step after the one denoted by previousStep. Will return null if nothing left (walk is terminated).
        /// </summary>
        private IAdrConfigurationStep GetNextStep(AdrConfigurationStep previousStep)
        {
            TEnum nextIdAsKey = GetKeyFromPreviousStep(previousStep);           
            // An override registered for the previous step's key takes over; if it returns null,
            // the walk falls back to the normal sequence.
            var customNextStep = _nextStepOverride.ContainsKey(nextIdAsKey) ? _nextStepOverride[nextIdAsKey](previousStep) : null;
            _logger.DebugFormat("Processing {0}. Custom next step : {1}", nextIdAsKey, customNextStep!=null);
            return (customNextStep != null) ? customNextStep : NextStepInSequence(nextIdAsKey, previousStep);
        }

        private IAdrConfigurationStep NextStepInSequence(TEnum key, AdrConfigurationStep previousStep)
        {
            int nextKeyAsInt = System.Convert.ToInt32(key) + 1;
            // Enum values are assumed to be contiguous: Enum.Parse of a missing number still
            // yields a cast value, and looking it up in CollectionObject may fail.
            var nextKey = (TEnum)Enum.Parse(typeof(TEnum), nextKeyAsInt.ToString(System.Globalization.CultureInfo.InvariantCulture));
            // False exactly when an override was used; the log below labels it "Custom next step".
            var isStandardNextStep = true;
            var nextStep = StandardNextStep(nextKey, nextKeyAsInt);
            if (_nextStepOverride.ContainsKey(nextKey))
            {
                nextStep = _nextStepOverride[nextKey](previousStep);
                isStandardNextStep = false;
            }
            _logger.DebugFormat("Next configuration step is {0}. Custom next step : {1}", nextKey, isStandardNextStep);
            return nextStep;
        }


        private IAdrConfigurationStep StandardNextStep(TEnum nextKey, int nextKeyAsInt)
        {
            // Returning null here ends the walk.
            if (nextKeyAsInt > Max) return null;

            var nextStep = new AdrConfigurationStep();
            nextStep.ObjectId = GetObjectId(nextKey, nextStep.Data);
            nextStep.Object = CollectionObject[nextKey];
            nextStep.Name = StepName;
            // Example: with Max 10, moving to key 4 reports 3 of 10 steps completed.
            nextStep.StepsCompleted = nextKeyAsInt - 1;
            nextStep.StepsInProcess = Max;

            return nextStep;
        }

        /// <summary>
        /// to be called by an overridde to jump to a later step
        /// </summary>
        protected IAdrConfigurationStep JumpToStep(TEnum nextKey)
        {
            // Convert.ToInt16 overflows for enum values above 32767.
            return StandardNextStep(nextKey, System.Convert.ToInt16(nextKey));
        }

        /// <summary>
        /// sets a standard (non-uniform) next step
        /// </summary>
        protected void OverrideStandardProcessingFor(TEnum entry, Func<AdrConfigurationStep, IAdrConfigurationStep> handleUsing)
        {
            _nextStepOverride[entry] = handleUsing;
        }

        protected TEnum GetSecondLevelKeyFromPreviousStep<TOuterIdEnum>(IAdrConfigurationStep previousStep)
        {
            IAdrObjectContainer id = previousStep.ObjectId as AdrObjectId<TOuterIdEnum>;
            if (id != null) id = id.Inner as AdrObjectId<TEnum>;
            // Falls back to the first key when the previous step's id is not nested under
            // TOuterIdEnum with an inner TEnum id.
            return (id == null) ? GetFirstKey() : id.IdAs<TEnum>();
        }

    }
}
