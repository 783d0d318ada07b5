using System;
using System.Linq.Expressions;

namespace ScreenService
{
    public static class MemberNameExtensions
    {
        /// <summary>
        /// The name of the method or property the expression calls, e.g. "GetPage" for <c>o =&gt; o.GetPage(request)</c>.
        /// </summary>
        public static string GetMemberName<T, TResult>(this T source, Expression<Func<T, TResult>> member)
        {
            switch (member.Body)
            {
                case MethodCallExpression call:
                    return call.Method.Name;
                case MemberExpression access:
                    return access.Member.Name;
                default:
                    throw new ArgumentException(member.ToString());
            }
        }
    }
}
