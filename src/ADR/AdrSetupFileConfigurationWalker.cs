/*
 * Hands out the steps for reading a setup file one at a time: each call takes the previous step
 * and returns the next, or null at the end. Site settings come first through the site walker, then
 * array settings through the array walker, then the remaining sections in StepsInOrder. Recorder
 * settings also pass through the recorder walker before the order moves on. Dispatch uses the
 * outer section identifier of the previous step's ObjectId, so steps from the sub-walkers must
 * carry their section's identifier.
 */
using System;
using System.Collections.Generic;
using Tormera.Common;
using Tormera.Devices.DataCollection.ADR.Setup;
using Tormera.Devices.DataCollection.Common;

namespace Tormera.Devices.DataCollection.ADR
{
    public class AdrSetupFileConfigurationWalker
    {
        private readonly ADRSetupFile file;

        /// <summary>
        /// Sections whose detail steps come from a sub-walker. Any other section advances straight
        /// to the next entry in StepsInOrder.
        /// </summary>
        private readonly Dictionary<SetupFileBaseIdentifier, Func<AdrConfigurationStep, IAdrConfigurationStep>> stepOperations;

        private readonly SiteConfigurationWalker siteWalker;
        private readonly ArrayConfigurationWalker arrayWalker;
        private readonly RecorderConfigurationWalker recorderWalker;

        public AdrSetupFileConfigurationWalker(IAdrSetupFile file)
        {
            // The sub-walkers below are built from sections of this concrete file, so the argument
            // must be an ADRSetupFile.
            this.file = file as ADRSetupFile;
            this.siteWalker = new SiteConfigurationWalker(this.file[SetupFileBaseIdentifier.SiteSettings] as SiteSettings);
            this.arrayWalker = new ArrayConfigurationWalker(this.file[SetupFileBaseIdentifier.ArraySettings] as ArraySettings);
            this.recorderWalker = new RecorderConfigurationWalker(this.file[SetupFileBaseIdentifier.RecorderSettings] as RecorderSettings);

            this.stepOperations = new Dictionary<SetupFileBaseIdentifier, Func<AdrConfigurationStep, IAdrConfigurationStep>>
                                      {
                                          { SetupFileBaseIdentifier.SiteSettings, NextSiteDetailStep },
                                          { SetupFileBaseIdentifier.ArraySettings, NextArrayDetailStep },
                                          { SetupFileBaseIdentifier.RecorderSettings, NextRecorderDetailStep },
                                      };
        }

        // The steps as they should be done.
        static readonly SetupFileBaseIdentifier[] StepsInOrder =
        {
            SetupFileBaseIdentifier.SiteSettings,
            SetupFileBaseIdentifier.ArraySettings,
            SetupFileBaseIdentifier.TriggerSettings,
            SetupFileBaseIdentifier.TimeChange,
            SetupFileBaseIdentifier.RecorderSettings,
            SetupFileBaseIdentifier.RemoteSettings
        };

        /// <summary>
        /// Passing null starts at the first site step. A non-null step must be an
        /// AdrConfigurationStep whose ObjectId is an AdrObjectId&lt;SetupFileBaseIdentifier&gt;,
        /// because that id is read without checks.
        /// </summary>
        public IAdrConfigurationStep GetNextConfigurationStep(IAdrConfigurationStep previousStep = null)
        {
            if (previousStep == null) return siteWalker.GetNextConfigurationStep();

            var step = previousStep as AdrConfigurationStep;
            var oid = step.ObjectId as AdrObjectId<SetupFileBaseIdentifier>;
            var key = oid.Id;
            return this.stepOperations.ContainsKey(key) ? this.stepOperations[key](step) : GetDefaultNextStep(previousStep);
        }

        /// <summary>
        /// Moves to the section after the previous one in StepsInOrder. It returns null when the
        /// previous section is the last one or not listed, which ends the sequence.
        /// </summary>
        private IAdrConfigurationStep GetDefaultNextStep(IAdrConfigurationStep previousStep)
        {
            var prevKey = SetupFileBaseIdentifier.None;
            var currentId = SetupFileBaseIdentifier.None;

            var currentIndex = 1;
            var previousAdrObjectId = previousStep.ObjectId as AdrObjectId<SetupFileBaseIdentifier>;
            if (previousAdrObjectId != null)
            {
                prevKey = previousAdrObjectId.Id;
            }
            var prevIndex = Array.FindIndex(StepsInOrder, p => p == prevKey);

            // Example: a previous step for TriggerSettings, at index 2, yields TimeChange with
            // StepsCompleted 3 of 6.
            if (prevIndex >= 0 && prevIndex < StepsInOrder.Length - 1)
            {
                currentId = StepsInOrder[prevIndex + 1];
                currentIndex = prevIndex + 1;
            }
            

            if (currentId == SetupFileBaseIdentifier.None)
            {
                return null;
            }

            var step = new AdrConfigurationStep
            {
                Object = this.file[currentId],
                Name = CommonResources.ReadingConfiguration,
                StepsCompleted = currentIndex,
                StepsInProcess = StepsInOrder.Length
            };
            // Wraps the step's Data under the section identifier, which GetNextConfigurationStep
            // keys on at the next call.
            step.ObjectId = new AdrObjectId<SetupFileBaseIdentifier>(currentId, step.Data);
            return step;
        }

        /// <summary>
        /// When the site walker has no more steps, the first array step follows.
        /// </summary>
        private IAdrConfigurationStep NextSiteDetailStep(AdrConfigurationStep previousStep)
        {
            return
                this.siteWalker.GetNextConfigurationStep(previousStep) ??
                this.arrayWalker.GetNextConfigurationStep();
        }

        private IAdrConfigurationStep NextArrayDetailStep(AdrConfigurationStep previousStep)
        {
            return this.arrayWalker.GetNextConfigurationStep(previousStep) ?? GetDefaultNextStep(previousStep);
        }

        /// <summary>
        /// Once the recorder walker has no more steps, the section order resumes, so RemoteSettings
        /// comes next and then the end.
        /// </summary>
        private IAdrConfigurationStep NextRecorderDetailStep(AdrConfigurationStep previousStep)
        {
            return this.recorderWalker.GetNextConfigurationStep(previousStep) ?? GetDefaultNextStep(previousStep);
        }
    }
}
