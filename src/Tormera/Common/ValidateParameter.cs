using System;
using System.Linq.Expressions;

namespace Tormera.Common
{
    public static class ValidateParameter
    {
        /// <summary>
        /// Throws ArgumentNullException, named after the parameter in the expression, when its
        /// value is null. For example IsNotNull(() => listener, "...") names "listener".
        /// </summary>
        public static void IsNotNull<T>(Expression<Func<T>> parameter, string message)
        {
            if (parameter.Compile()() != null) return;
            var name = parameter.Body is MemberExpression member ? member.Member.Name : parameter.ToString();
            throw new ArgumentNullException(name, message);
        }
    }
}
