using NHibernate;

namespace Tormera.Common.Data
{
    /// <summary>
    /// One step of the database migration. Steps run in order of their step number.
    /// </summary>
    public interface IDataMigration
    {
        int StepNumber { get; }

        /// <summary>
        /// Brings the database on the session up to this step; does nothing when it already is.
        /// </summary>
        void Process(ISession session);
    }
}
