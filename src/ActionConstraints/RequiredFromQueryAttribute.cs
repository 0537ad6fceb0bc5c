using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ActionConstraints;
using Microsoft.AspNetCore.Mvc.ApplicationModels;

namespace WelleVia.ActionConstraints
{
    /// <summary>
    /// Binds the parameter from the query string, and lets the action match only when the query
    /// string holds that key, so a request without it is not routed to the action.
    /// </summary>
    public class RequiredFromQueryAttribute : FromQueryAttribute, IParameterModelConvention
    {
        public void Apply(ParameterModel parameter)
        {
            var key = Name ?? parameter.ParameterName;
            foreach (var selector in parameter.Action.Selectors)
            {
                selector.ActionConstraints.Add(new RequiredFromQueryActionConstraint(key));
            }
        }
    }

    public class RequiredFromQueryActionConstraint : IActionConstraint
    {
        private readonly string parameter;

        public RequiredFromQueryActionConstraint(string parameter)
        {
            this.parameter = parameter;
        }

        public int Order => 999;

        public bool Accept(ActionConstraintContext context)
        {
            return context.RouteContext.HttpContext.Request.Query.ContainsKey(parameter);
        }
    }
}
