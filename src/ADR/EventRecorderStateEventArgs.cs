/*
 * Carries an event recorder memory state, an active sensor count and an optional progress value to
 * event handlers, all fixed at construction.
 */
using System;

namespace Tormera.Devices.DataCollection.ADR
{
    public class EventRecorderStateEventArgs : EventArgs
    {
        public EventRecorderStateEventArgs(EventRecorderMemoryState state, Int32 activeSensors, Double? progress = null)
        {
            State = state;
            ActiveSensors = activeSensors;
            Progress = progress;
        }

        public EventRecorderMemoryState State { get; private set; }
        public Int32 ActiveSensors { get; private set; }
        public Double? Progress { get; private set; }
    }
}
