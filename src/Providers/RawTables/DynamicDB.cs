/*
 * Captures open generic Queryable method definitions from sample lambdas, so code can close them
 * over element types known only at run time and invoke them by reflection. Each static field is
 * filled once when the type initializes. A caller closes a definition with MakeGenericMethod and
 * then passes it to Call, with the source queryable and any lambda as arguments.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Collections.Generic;
using System.Linq.Expressions;
using NLog;
using static WelleVia.Providers.RawTables.Search;

namespace WelleVia.Providers.RawTables
{
    public static class DynamicDB
	{
	    /// <summary>
	    /// Reads the method called in the lambda body and returns its open definition. For example,
	    /// source.Select(selector) yields Queryable.Select with two type parameters instead of
	    /// Select&lt;object, object&gt;. A body that is not a method call fails the cast.
	    /// </summary>
	    public static MethodInfo GetGenericMethodDefinition<TDelegate>(Expression<TDelegate> e)
	    {
	        return ((MethodCallExpression) e.Body).Method.GetGenericMethodDefinition();
	    }

	    public static object Call(MethodInfo method, params object[] parameters)
	    {
	        // Passes null as the target, so it fits only static methods such as the Queryable
	        // extensions held below; parameters follow the method's own order, source first.
	        return method.Invoke(null, parameters);
	    }

	    public static readonly MethodInfo Select = GetGenericMethodDefinition<Func<IQueryable<object>, Expression<Func<object, object>>, IQueryable<object>>>(
	        (IQueryable<object> source, Expression<Func<object, object>> selector) => source.Select(selector)
                );
	    /// <summary>
	    /// The sample lambda is typed to return object, but only the called method is kept, so this
	    /// still yields Queryable.Where.
	    /// </summary>
	    public static readonly MethodInfo Where = GetGenericMethodDefinition<Func<IQueryable<object>, Expression<Func<object, bool>>, object>>(
	        (IQueryable<object> source, Expression<Func<object, bool>> predicate) => source.Where(predicate)
	        );

	    /// <summary>
	    /// Throws when more than one row matches.
	    /// </summary>
	    public static readonly MethodInfo SingleOrDefault = GetGenericMethodDefinition<Func<IQueryable<object>, object>>(
	        (IQueryable<object> source) => source.SingleOrDefault()
	        );

	    public static readonly MethodInfo ToList = GetGenericMethodDefinition<Func<IQueryable<object>, List<object>>>(
	        (IQueryable<object> source) => source.ToList()
	        );
	}
}
