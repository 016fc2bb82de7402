/*
 * Sabre version of the remote screen and keypad: StartInterface opens the session and
 * StopInterface ends it. SendKey sends a character with optional modifiers, and screen updates
 * arrive through the line and cursor events.
 */
using System;
using Tormera.Common;
using Tormera.Devices.DataCollection.ADR;
using Tormera.Devices.DataCollection.Common;

namespace Tormera.Devices.DataCollection.Sabre
{
    public interface ISabreScreenAndKeyboardTask : ITormeraCommand
    {
        event EventHandler<SabreUiEventArgs> SabreUiLineUpdate;
        event EventHandler<SabreCursorEventArgs> SabreUiCursorUpdate;
        event EventHandler<CommunicationEventArgs> OnUiOff;
        void SendKey(char expectedCharacter, ShiftState shift = ShiftState.None);
        void StartInterface();
        void StopInterface();
    }
}
