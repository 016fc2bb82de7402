/*
 * Remote screen and keypad session: StartMonitoring begins line and cursor updates, SendKey sends
 * a key, and StopMonitoring ends the session.
 */
using System;
using Tormera.Common;
using Tormera.Devices.DataCollection.Common;

namespace Tormera.Devices.DataCollection.ADR
{
    public interface IScreenAndKeyboardTask: ITormeraCommand
    {
        event EventHandler<AdrUILineEventArgs> LineUpdated;
        event EventHandler<CommunicationEventArgs> OnUiOff;
        /// <summary>
        /// Takes a char rather than a VirtualKey, so the key is chosen by its character.
        /// </summary>
        void SendKey(char expectedCharacter);
        event EventHandler<CursorPositionEventArgs> CursorPositionChanged;
        event EventHandler<CursorTypeEventArgs> CursorTypeChanged;
        void StartMonitoring();
        void StopMonitoring();
    }
}
