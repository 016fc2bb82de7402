/*
 * Sabre cursor styles with explicit codes that are neither sequential nor listed in numeric order.
 */
namespace Tormera.Devices.DataCollection.ADR
{
    public enum SabreCursorType { Normal = 0, Inverse = 5, NormalBlinking = 8, InverseBlinking = 13, Bold = 7, BoldBlinking = 15 }
}
