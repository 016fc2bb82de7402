using System.Collections.Generic;
using NHibernate;

namespace Tormera.Data
{
    /// <summary>
    /// Data persistence over an NHibernate session. Each delete is written to the database at once.
    /// </summary>
    public class NHibernateDataPersistence : IDataPersistence
    {
        private readonly ISession _session;

        public NHibernateDataPersistence(ISession session)
        {
            _session = session;
        }

        public IList<T> Retrieve<T>(string hql, QueryParameter[] parameters)
        {
            var query = _session.CreateQuery(hql);
            foreach (var parameter in parameters)
            {
                query.SetParameter(parameter.Name, parameter.Value);
            }
            return query.List<T>();
        }

        public void Delete(object entity)
        {
            _session.Delete(entity);
            _session.Flush();
        }
    }
}
