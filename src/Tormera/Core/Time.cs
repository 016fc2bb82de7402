using System;

namespace Tormera.Core
{
    /// <summary>
    /// A clock, behind an interface so that a task can be given another.
    /// </summary>
    public interface ITime
    {
        DateTime UtcNow();
    }

    /// <summary>
    /// The PC's clock.
    /// </summary>
    public class SystemTime : ITime
    {
        public DateTime UtcNow()
        {
            return DateTime.UtcNow;
        }
    }
}
