/*
 * Builds a DataTableModel from a lambda that names a controller action, and provides helpers that
 * read the called method off such a lambda and turn cell values into display text. DataTableModel
 * uses IsEnumerable to pick out the columns that hold collections.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Web.Mvc;
using System.Web.Routing;

namespace MvcDataTables
{
    public static class DataTableExtensions
    {
        /// <summary>
        /// The controller and row types come from the generic arguments. Only the method name is
        /// read from the lambda, which is never run; e.g. c =&gt; c.GetEpisodes(null) gives
        /// "GetEpisodes".
        /// </summary>
        public static DataTableModel DataTableModel<TController, T>(this HtmlHelper html, Expression<Func<TController, DataTableResult<T>>> getFunction)
        {
            var urlHelper = new UrlHelper(html.ViewContext.RequestContext);
            
            var methodName = getFunction.MethodInfo().Name;

            return new DataTableModel(urlHelper, typeof(TController), typeof(T), methodName);
        }

        public static MethodInfo MethodInfo(this Expression method)
        {
            var lambda = method as LambdaExpression;

            // Throws ArgumentNullException if the expression is not a lambda. The check below
            // throws it too if the lambda body is not a method call, such as a property access.
            if (lambda == null)
                throw new ArgumentNullException("method");

            MethodCallExpression methodExpr = null;

            if (lambda.Body.NodeType == ExpressionType.Call)
                methodExpr = lambda.Body as MethodCallExpression;

            if (methodExpr == null)
                throw new ArgumentNullException("method");

            return methodExpr.Method;
        }

        public static string ToStringOrDefault(this object obj)
        {
            if (obj == null)
                return String.Empty;

            // A generic collection shows as its count, e.g. three elements give "3 items...", and
            // an empty one gives an empty string.
            if (IsEnumerable(obj.GetType()))
            {
                var enumerable = ((System.Collections.IEnumerable)obj).Cast<object>();
                var length = enumerable.Count();

                return length > 0 ? String.Format("{0} items...", length) : String.Empty;
            }

            return obj.ToString();
        }

        public static bool IsEnumerable(Type type)
        {
            // At least one generic argument is required, so string and arrays such as int[] count
            // as not enumerable, while List<T> does.
            return typeof (System.Collections.IEnumerable).IsAssignableFrom(type) && type.GenericTypeArguments.Length > 0;
        }
    }
}
