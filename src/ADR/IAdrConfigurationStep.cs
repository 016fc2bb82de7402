/*
 * One configuration step that can be read and written; it pairs a setup object's id with its block
 * and reports how many steps are done or still running.
 */
using System;
using Tormera.Devices.DataCollection.ADR.Setup;

namespace Tormera.Devices.DataCollection.ADR
{
    public interface IAdrConfigurationStep
    {
        IAdrObject ObjectId { get; }
        IAdrObjectBlock Object { get; }
        string Name { get; }
        int StepsCompleted { get; }
        int StepsInProcess { get; }
        void Read();
        void Write();
    }
}
