using System.Collections.Generic;

namespace Tormera.Data
{
    /// <summary>
    /// Reads and removes stored objects.
    /// </summary>
    public interface IDataPersistence
    {
        /// <summary>
        /// The objects the HQL query selects, with its named parameters set.
        /// </summary>
        IList<T> Retrieve<T>(string hql, QueryParameter[] parameters);

        void Delete(object entity);
    }
}
