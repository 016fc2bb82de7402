using System.Threading;

namespace Tormera.Common
{
    /// <summary>
    /// A task handed out by a device. Execute triggers it on the caller's thread; it reports its
    /// status, text and progress through Info.
    /// </summary>
    public interface ITormeraCommand
    {
        TaskInfo Info { get; set; }

        /// <summary>
        /// The task that runs this one as a step, or null for a task run on its own.
        /// </summary>
        ITormeraCommand Parent { get; set; }

        bool AbortRequested { get; }

        /// <summary>
        /// A cancel through this source is seen as an abort request.
        /// </summary>
        CancellationTokenSource CancellationTokenSource { get; set; }

        void Execute(object commandParameters);

        void RequestAbort();
    }
}
