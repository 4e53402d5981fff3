// Stand-in for the SqlSugar ORM (not served here): turns a condition lambda into a SQL WHERE
// clause; every value becomes a parameter.
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace SqlSugar
{
    internal class SqlTranslator
    {
        private readonly EntityInfo info;
        private readonly List<SugarParameter> pars;

        public SqlTranslator(EntityInfo info, List<SugarParameter> pars) { this.info = info; this.pars = pars; }

        public string Translate(Expression e)
        {
            switch (e.NodeType)
            {
                case ExpressionType.AndAlso: return Binary((BinaryExpression)e, "AND");
                case ExpressionType.OrElse: return Binary((BinaryExpression)e, "OR");
                case ExpressionType.Equal: return Compare((BinaryExpression)e, "=", "IS");
                case ExpressionType.NotEqual: return Compare((BinaryExpression)e, "<>", "IS NOT");
                case ExpressionType.LessThan: return Binary((BinaryExpression)e, "<");
                case ExpressionType.LessThanOrEqual: return Binary((BinaryExpression)e, "<=");
                case ExpressionType.GreaterThan: return Binary((BinaryExpression)e, ">");
                case ExpressionType.GreaterThanOrEqual: return Binary((BinaryExpression)e, ">=");
                case ExpressionType.Not: return "(NOT " + Translate(((UnaryExpression)e).Operand) + ")";
                case ExpressionType.Convert: return Translate(((UnaryExpression)e).Operand);
                case ExpressionType.Call: return Call((MethodCallExpression)e);
                case ExpressionType.MemberAccess when IsColumn(e):
                    string column = "[" + info.Column(((MemberExpression)e).Member).Name + "]";
                    return e.Type == typeof(bool) ? "(" + column + " = 1)" : column;
                default:
                    object value = Evaluate(e);
                    if (value is bool b) return b ? "(1 = 1)" : "(1 = 0)";
                    return Parameter(value);
            }
        }

        private string Binary(BinaryExpression e, string op)
        {
            return "(" + Translate(e.Left) + " " + op + " " + Translate(e.Right) + ")";
        }

        private string Compare(BinaryExpression e, string op, string nullOp)
        {
            if (!IsColumn(e.Right) && Evaluate(e.Right) == null) return "(" + Translate(e.Left) + " " + nullOp + " NULL)";
            return Binary(e, op);
        }

        private string Call(MethodCallExpression e)
        {
            if (e.Method.DeclaringType == typeof(string) && e.Object != null && e.Arguments.Count == 1)
            {
                if (e.Method.Name == "Equals") return "(" + Translate(e.Object) + " = " + Translate(e.Arguments[0]) + ")";
                if (e.Method.Name == "Contains") return "(" + Translate(e.Object) + " LIKE '%' || " + Translate(e.Arguments[0]) + " || '%')";
            }
            // Any other method call over a column throws in this stub. SqlSugar also translates
            // calls such as StartsWith and EndsWith.
            if (IsColumnBased(e)) throw new NotSupportedException("Not translated to SQL: " + e);
            return Parameter(Evaluate(e));
        }

        private string Parameter(object value)
        {
            string name = "@w" + pars.Count;
            pars.Add(new SugarParameter(name, value));
            return name;
        }

        private static bool IsColumn(Expression e)
        {
            return e is MemberExpression m && m.Expression is ParameterExpression;
        }

        private static bool IsColumnBased(Expression e)
        {
            var finder = new ParameterFinder();
            finder.Visit(e);
            return finder.Found;
        }

        private static object Evaluate(Expression e)
        {
            if (e is ConstantExpression c) return c.Value;
            return Expression.Lambda(e).Compile().DynamicInvoke();
        }

        private class ParameterFinder : ExpressionVisitor
        {
            public bool Found;
            protected override Expression VisitParameter(ParameterExpression node) { Found = true; return node; }
        }
    }
}
