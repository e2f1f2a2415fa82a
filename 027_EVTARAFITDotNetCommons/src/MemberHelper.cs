/*
 * Turns a lambda into the name of the member or method it refers to. Both public overloads funnel
 * into one private method, which inspects the lambda body.
 */
using System;
using System.Linq.Expressions;

namespace EVTARA.FIT.DotNetCommons
{
    /// <summary>
    /// Names of members taken from expressions, e.g. GetMemberName(() => IsEnabled) is "IsEnabled".
    /// </summary>
    public static class MemberHelper
    {
        public static string GetMemberName<T>(Expression<Func<T>> expression)
        {
            return GetMemberName((LambdaExpression)expression);
        }

        public static string GetMemberName(Expression<Action> expression)
        {
            return GetMemberName((LambdaExpression)expression);
        }

        private static string GetMemberName(LambdaExpression expression)
        {
            Expression body = expression.Body;
            // A conversion wraps the member access when a value-typed property is boxed for an
            // object-typed lambda, so it is unwrapped first.
            if (body is UnaryExpression) body = ((UnaryExpression)body).Operand;
            if (body is MemberExpression) return ((MemberExpression)body).Member.Name;
            // A method-call body yields the method's name: () => Save() gives "Save".
            if (body is MethodCallExpression) return ((MethodCallExpression)body).Method.Name;
            // Any other body, such as a constant or arithmetic, has no single member to name.
            throw new ArgumentException("The expression does not name a member.", "expression");
        }
    }
}
