/*
 * Translates a LINQ expression tree into an SQL string by visiting its nodes and appending text to
 * the builder on top of a stack. The constructor visits the whole expression, so Sql is ready as
 * soon as construction finishes. Queryable and Enumerable calls become select, where, join and
 * range clauses, and string, DateTime and compare calls become SQL expressions. Binary and Not
 * nodes become operators, constants become literals, and members of the lambda parameter become
 * column or table names. Dialect-specific text comes from the session's SqlProvider. ExtractVisit
 * renders a subtree into a temporary builder so its text can be placed inside format strings or
 * provider calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text;

namespace AlveFen.FFrx.Persistence.Db
{
    internal partial class DbQueryExpression : ExpressionVisitor
    {
        /// <summary>
        /// Supplies the serializers, entity metadata and SqlProvider used while translating.
        /// </summary>
        private readonly DbSession session;
        /// <summary>
        /// The top builder is the current output target. The bottom builder holds the final query,
        /// and extra builders exist only while ExtractVisit runs.
        /// </summary>
        private readonly Stack<StringBuilder> sql = new Stack<StringBuilder>();

        /// <summary>
        /// Init query parser
        /// </summary>
        /// <param name="expression">Linq expression</param>
        /// <param name="session">Database artefact preparators</param>
        public DbQueryExpression(Expression expression, DbSession session)
        {
            this.session = session;

            // Must be pushed before Visit, because Write and Sql both Peek the stack and Peek
            // throws on an empty Stack.
            sql.Push(new StringBuilder());

            Visit(expression);
        }

        /// <summary>
        /// Sql produced from expression
        /// </summary>
        public string Sql
        {
            // Reads the top builder, so inside ExtractVisit this returns the nested fragment, not
            // the whole query.
            get { return sql.Peek().ToString(); }
        }

        protected SqlProvider SqlProvider
        {
            get { return session.SqlProvider; }
        }

        /// <summary>
        /// When all three args are null the text is appended verbatim, so literal braces survive;
        /// any non-null arg switches to string.Format. For example, Write("({0} IS NULL OR {0} =
        /// '')", "c") appends (c IS NULL OR c = '').
        /// </summary>
        protected void Write(object sql, object arg1 = null, object arg2 = null, object arg3 = null)
        {
            this.sql.Peek().Append(arg1 == null && arg2 == null && arg3 == null ? sql.ToString() : string.Format(sql.ToString(), arg1, arg2, arg3));
        }

        /// <summary>
        /// Pop sits in finally so that an exception thrown mid-visit still restores the stack to
        /// the caller's builder.
        /// </summary>
        protected string ExtractVisit(Expression e)
        {
            this.sql.Push(new StringBuilder());
            try
            {
                Visit(e);
                // Sql is read before finally pops the temporary builder, so the fragment is
                // captured first.
                return Sql;
            }
            finally
            {
                this.sql.Pop();
            }
        }
        #region Expression Visitor
        /// <summary>
        /// Visitor für "Methodenaufrufe".
        /// d.h. Select(), Where(), Any() etc.
        /// </summary>
        ///<param name="node">Abstrakte Repräsentation eines Ausdrucks aus Microsofts LINQ Bibliothek.</param>
        protected override Expression VisitMethodCall(MethodCallExpression node)
        {
            // LINQ operators are recognized by their declaring type and name.
            if (node.Method.DeclaringType == typeof(Queryable) || node.Method.DeclaringType == typeof(Enumerable))
            {
                switch (node.Method.Name)
                {
                    case "Where":
                        // The source is written first so that " where ..." follows the source's
                        // select text.
                        this.Visit(node.Arguments[0]);
                        // Queryable passes the predicate as a Quote node; StripQuotes unwraps it
                        // to the lambda, and only its body is translated.
                        var lambda = (LambdaExpression)StripQuotes(node.Arguments[1]);
                        this.Write(" where ");
                        this.Visit(lambda.Body);
                        return node;

                    case "Join":
                        // Only the outer and inner sources are rendered here; the remaining
                        // arguments of Join are not visited.
                        this.Visit(node.Arguments[0]);
                        this.Write(" inner join ");
                        this.Visit(node.Arguments[1]);
                        return node;

                    case "Select":
                        // The projection body is written before its source, giving select <body> *
                        // from (<source>).
                        this.Write("select ");
                        var selector = (LambdaExpression)StripQuotes(node.Arguments[1]);
                        this.Visit(selector.Body);
                        this.Write(" * from (");
                        this.Visit(node.Arguments[0]);
                        this.Write(")");
                        return node;

                    case "First":
                        // The source is rendered to a string so that the optional predicate can be
                        // appended before the whole is wrapped. With FirebirdSqlProvider this
                        // gives select first 1 * from (<source> where <pred>) t.
                        var first = ExtractVisit(node.Arguments[0]);
                        if (node.Arguments.Count > 1) first += " where " + ExtractVisit(((LambdaExpression)StripQuotes(node.Arguments[1])).Body);
                        this.Write(SqlProvider.GetSQLSelectRange(first, null, 1));
                        return node;
                }
                // Any other Queryable or Enumerable method is rejected.
                throw new NotSupportedException(string.Format("Queryable Method '{0}' not supported!", node.Method.Name));
            }

            if (node.Method.DeclaringType == typeof(string))
            {
                switch (node.Method.Name)
                {
                    case "StartsWith":
                        // The LIKE pattern is built in SQL by concatenation with the provider's
                        // operator. With Firebird, c.StartsWith("A") becomes (c LIKE 'A' || '%').
                        Write("({0} LIKE {1} {2} '%')", ExtractVisit(node.Object), ExtractVisit(node.Arguments[0]), SqlProvider.GetSqlStringConcat());
                        return node;

                    case "EndsWith":
                        // Here the concat operator {2} precedes the search text {1}, putting the
                        // wildcard in front.
                        Write("({0} LIKE '%' {2} {1})", ExtractVisit(node.Object), ExtractVisit(node.Arguments[0]), SqlProvider.GetSqlStringConcat());
                        return node;

                    case "Contains":
                        Write("({0} LIKE '%' {2} {1} {2} '%')", ExtractVisit(node.Object), ExtractVisit(node.Arguments[0]), SqlProvider.GetSqlStringConcat());
                        return node;

                    case "Concat":
                        IList<Expression> args = node.Arguments;
                        // string.Concat with params passes a single array; flattening it lets each
                        // element become its own operand.
                        if (args.Count == 1 && args[0].NodeType == ExpressionType.NewArrayInit)
                        {
                            args = ((NewArrayExpression)args[0]).Expressions;
                        }

                        int index = 0;
                        int count = args.Count;
                        while (index < count)
                        {
                            if (index > 0)
                            {
                                // A separator is written only between operands, so n operands get
                                // n-1 concat operators.
                                Write(" " + session.SqlProvider.GetSqlStringConcat() + " ");
                            }

                            Visit(args[index]);
                            index++;
                        }
                        return node;

                    case "IsNullOrEmpty":
                        // {0} appears twice, so the argument is rendered once and repeated in both
                        // tests.
                        Write("({0} IS NULL OR {0} = '')", ExtractVisit(node.Arguments[0]));
                        return node;

                    case "ToUpper":
                        Write(SqlProvider.GetSqlStringToUpper(ExtractVisit(node.Object)));
                        return node;

                    case "ToLower":
                        Write(SqlProvider.GetSqlStringToLower(ExtractVisit(node.Object)));
                        return node;

                    case "Replace":
                        Write(SqlProvider.GetSqlStringReplace(ExtractVisit(node.Object), ExtractVisit(node.Arguments[0]), ExtractVisit(node.Arguments[1])));
                        return node;

                    case "Substring":
                        Write(SqlProvider.GetSqlSubstring(ExtractVisit(node.Object), ExtractVisit(node.Arguments[0]), node.Arguments.Count > 1 ? node.Arguments[1] : null));
                        return node;

                    case "Remove":
                        Write(SqlProvider.GetSqlStringRemove(ExtractVisit(node.Object), ExtractVisit(node.Arguments[0]), node.Arguments.Count > 1 ? node.Arguments[1] : null));
                        return node;

                    case "IndexOf":
                        Write(SqlProvider.GetSqlStringIndex(ExtractVisit(node.Object), ExtractVisit(node.Arguments[0]), node.Arguments.Count > 1 ? node.Arguments[1] : null, node.Arguments.Count > 2 ? node.Arguments[2] : null));
                        return node;

                    case "Trim":
                        Write(SqlProvider.GetSqlStringTrim(ExtractVisit(node.Object)));
                        return node;
                }
            }

            if (node.Method.DeclaringType == typeof(DateTime))

            {
                switch (node.Method.Name)
                {
                    case "op_Subtract":
                        // Only DateTime minus DateTime is translated. Other op_Subtract forms
                        // break out and fall through to the checks below, ending in
                        // NotSupportedException.
                        if (node.Arguments[1].Type == typeof(DateTime))
                        {
                            Write("DATEDIFF(");
                            Visit(node.Arguments[0]);
                            Write(", ");
                            Visit(node.Arguments[1]);
                            Write(")");
                            return node;
                        }
                        break;

                    case "AddYears":
                        // Output has the form DATEADD(unit, amount, date), with the amount from
                        // Arguments[0] and the date from the instance.
                        Write("DATEADD(YYYY,");
                        Visit(node.Arguments[0]);
                        Write(",");
                        Visit(node.Object);
                        Write(")");
                        return node;

                    case "AddMonths":
                        Write("DATEADD(MM,");
                        Visit(node.Arguments[0]);
                        Write(",");
                        Visit(node.Object);
                        Write(")");
                        return node;

                    case "AddDays":
                        Write("DATEADD(DAY,");
                        Visit(node.Arguments[0]);
                        Write(",");
                        Visit(node.Object);
                        Write(")");
                        return node;

                    case "AddHours":
                        Write("DATEADD(HH,");
                        Visit(node.Arguments[0]);
                        Write(",");
                        Visit(node.Object);
                        Write(")");
                        return node;

                    case "AddMinutes":
                        Write("DATEADD(MI,");
                        Visit(node.Arguments[0]);
                        Write(",");
                        Visit(node.Object);
                        Write(")");
                        return node;

                    case "AddSeconds":
                        Write("DATEADD(SS,");
                        Visit(node.Arguments[0]);
                        Write(",");
                        Visit(node.Object);
                        Write(")");
                        return node;

                    case "AddMilliseconds":
                        Write("DATEADD(MS,");
                        Visit(node.Arguments[0]);
                        Write(",");
                        Visit(node.Object);
                        Write(")");
                        return node;
                }
            }

            // Instance CompareTo on any type becomes a CASE expression that visits both operands
            // twice. For example, a.CompareTo(b) becomes (CASE WHEN a = b THEN 0 WHEN a < b THEN
            // -1 ELSE 1 END).
            if (!node.Method.IsStatic && node.Method.Name == "CompareTo" && node.Method.ReturnType == typeof(int) && node.Arguments.Count == 1)
            {
                Write("(CASE WHEN ");
                Visit(node.Object);
                Write(" = ");
                Visit(node.Arguments[0]);
                Write(" THEN 0 WHEN ");
                Visit(node.Object);
                Write(" < ");
                Visit(node.Arguments[0]);
                Write(" THEN -1 ELSE 1 END)");
                return node;
            }

            // Static Compare(x, y) on any declaring type, such as string.Compare, gets the same
            // CASE form.
            if (node.Method.IsStatic && node.Method.Name == "Compare" && node.Method.ReturnType == typeof(int) && node.Arguments.Count == 2)
            {
                Write("(CASE WHEN ");
                Visit(node.Arguments[0]);
                Write(" = ");
                Visit(node.Arguments[1]);
                Write(" THEN 0 WHEN ");
                Visit(node.Arguments[0]);
                Write(" < ");
                Visit(node.Arguments[1]);
                Write(" THEN -1 ELSE 1 END)");
                return node;
            }

            // Reached by every method not matched above, including unhandled string and DateTime
            // methods.
            throw new NotSupportedException(string.Format("Method '{0}.{1}' not supported!", node.Method.DeclaringType.ToString(), node.Method.Name));
        }


        /// <param name="node">Abstrakte Repräsentation eines Ausdrucks aus Microsofts LINQ Bibliothek.</param>
        protected override Expression VisitUnary(UnaryExpression node)
        {
            // Only logical Not writes text. Other unary nodes, such as Convert, go to the base
            // visitor, which visits the operand so only its text appears.
            switch (node.NodeType)
            {
                case ExpressionType.Not:
                    Write(" not ");
                    Visit(node.Operand);
                    return node;
            }
            return base.VisitUnary(node);
        }

        /// <param name="node">Abstrakte Repräsentation eines Ausdrucks aus Microsofts LINQ Bibliothek.</param>
        protected override Expression VisitBinary(BinaryExpression node)
        {
            // Only a null constant on the right side is detected, so x == null becomes (x is
            // null).
            bool isNull = node.Right is ConstantExpression && ((ConstantExpression)node.Right).Value == null;

            // Every binary node is wrapped in parentheses so that nested expressions keep the C#
            // grouping.
            Write("(");
            this.Visit(node.Left);

            switch (node.NodeType)
            {
                case ExpressionType.And:
                case ExpressionType.AndAlso:
                    Write(" and ");
                    break;

                case ExpressionType.Or:
                case ExpressionType.OrElse:
                    Write(" or ");
                    break;

                case ExpressionType.Equal:
                    if (isNull) Write(" is ");
                    else Write(" = ");
                    break;

                case ExpressionType.NotEqual:
                    if (isNull) Write(" is not ");
                    else Write(" <> ");
                    break;

                case ExpressionType.LessThan:
                    Write(" < ");
                    break;

                case ExpressionType.LessThanOrEqual:
                    Write(" <= ");
                    break;

                case ExpressionType.GreaterThan:
                    Write(" > ");
                    break;

                case ExpressionType.GreaterThanOrEqual:
                    Write(" >= ");
                    break;

                default:
                    // Arithmetic and other operators have no mapping here and are rejected.
                    throw new NotSupportedException(string.Format("Binary operator '{0}' not supported!", node.NodeType));
            }

            this.Visit(node.Right);
            Write(")");
            return node;
        }

        /// <param name="node">Abstrakte Repräsentation eines Ausdrucks aus Microsofts LINQ Bibliothek.</param>
        protected override Expression VisitConstant(ConstantExpression node)
        {
            // A constant IQueryable is the query root; it becomes the provider's SELECT of the
            // columns the entity's serializer deserializes.
            IQueryable q = node.Value as IQueryable;
            if (q != null)
            {
                DbSerializer s = session.GetDbSerializer(q.ElementType);
                string select = session.SqlProvider.GetSQLSelect(s.ColumnsForDeserialize, "");
                Write(select);
            }
            else if (node.Value == null)
            {
                Write("null");
            }
            else
            {
                switch (Type.GetTypeCode(node.Value.GetType()))
                {
                    case TypeCode.Boolean:
                        // Booleans are written as 1 or 0.
                        Write(((bool)node.Value) ? 1 : 0);
                        break;

                    case TypeCode.String:
                        Write("'");
                        // Embedded quotes are doubled, so O'Brien becomes 'O''Brien'. The value is
                        // passed as a format argument, so braces inside it are not parsed.
                        Write("{0}", node.Value.ToString().Replace("'", "''"));
                        Write("'");
                        break;

                    case TypeCode.DateTime:
                        // The invariant culture keeps the date text independent of the current
                        // culture.
                        Write("'{0}'", ((DateTime)node.Value).ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture));
                        break;

                    case TypeCode.Object:
                        throw new NotSupportedException(string.Format("Constant for '{0}' not supported!", node.Value));

                    default:
                        // Numbers use the invariant culture so that the decimal separator is a
                        // point, for example 1.5 rather than 1,5.
                        Write(Convert.ToString(node.Value, System.Globalization.CultureInfo.InvariantCulture));
                        break;
                }
            }
            return node;
        }

        /// <param name="node">Abstrakte Repräsentation eines Ausdrucks aus Microsofts LINQ Bibliothek.</param>
        protected override Expression VisitMember(MemberExpression node)
        {
            // Only members accessed directly on the lambda parameter are translated.
            if (node.Expression != null && node.Expression.NodeType == ExpressionType.Parameter)
            {
                // The entity type is the element type of the type the member was reflected from,
                // so a sequence-typed reflected type maps to its elements.
                Type type = TypeHelper.GetElementType(TypeHelper.GetReflectedType(node.Member));

                var et = session.GetDbSerializer(type).Entity;
                // A member declared by the resolved type maps to a column. Otherwise the entity's
                // table name is written.
                if (type == node.Member.DeclaringType)
                {
                    AlveFen.FFrx.MetaData.MetaBaseColumn mc;
                    if (et.TryGetColumnByMemberInfo(node.Member, out mc, AlveFen.FFrx.Common.MetaUsage.Database))
                    {
                        Write(session.SqlProvider.MapColumnName(mc, true));
                    }
                    else throw new InvalidOperationException(string.Format("Member '{0}' is not defined as Database-Column!", node.Member.Name));
                }
                else
                {
                    Write(session.SqlProvider.MapTableName(et));
                }
                return node;
            }
            // property names only allowed
            throw new NotSupportedException(string.Format("Member '{0}' is not supported!", node.Member.Name));
        }
        #endregion

        /// <summary>
        /// Queryable methods wrap lambda arguments in Quote nodes; any nesting is unwrapped until a
        /// non-quote node remains.
        /// </summary>
        private static Expression StripQuotes(Expression e)
        {
            while (e.NodeType == ExpressionType.Quote)
            {
                e = ((UnaryExpression)e).Operand;
            }
            return e;
        }
    }
}
