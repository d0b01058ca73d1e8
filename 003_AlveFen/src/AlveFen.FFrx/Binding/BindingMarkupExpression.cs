/*
 * Parses a binding template into markup expressions and feeds each parsed property into a binding
 * target. BindingMarkupExpressionReader creates BindingMarkupExpression nodes. Their property
 * dictionary stores each added entry and then forwards it to the target's AssignProperty. Nested
 * markup is read by a child reader built on target.CreateChildTarget(name), so inner properties
 * reach child targets. Unnamed positional arguments are named by the target's GetDefaultProperty.
 */
using AlveFen.Xpressr.Expressions;
using AlveFen.Xpressr.Expressions.Markup;

namespace AlveFen.FFrx.Binding
{
    internal class BindingMarkupExpressionProperties : ExpressionDictionary<IExpression>
    {
        private readonly IBindingExpressionTarget target;
        public BindingMarkupExpressionProperties(string name, IBindingExpressionTarget target) : base(name)
        {
            this.target = target;
        }
        public override void Add(string key, IExpression value)
        {
            base.Add(key, value);
            target.AssignProperty(key, value);
        }
    }

    internal class BindingMarkupExpression : MarkupExpression
    {
        public BindingMarkupExpression(string name, IBindingExpressionTarget target) : base(name, new BindingMarkupExpressionProperties("Properties", target))
        {
            Target = target;
        }

        public IBindingExpressionTarget Target { get; private set; }

        public override bool GetDefaultProperty(int index, out string name)
        {
            return Target.GetDefaultProperty(index, out name);
        }
    }

    internal class BindingMarkupExpressionReader : MarkupExpressionReader
    {
        private readonly IBindingExpressionTarget target;
        public BindingMarkupExpressionReader(string name, IBindingExpressionTarget target) : base(name)
        {
            this.target = target;
        }

        public void Read(string template)
        {
            // Null or empty templates are ignored, and the target receives nothing.
            if (string.IsNullOrEmpty(template))
                return;
            // Bare templates are wrapped, so Path=Name is read as {Path=Name}.
            if (!template.StartsWith("{"))
                template = "{" + template + "}";
            IExpressionSource source = new StringExpressionSource(template);
            IExpression expression;
            base.Read(source, out expression);
            // Text left after the parsed expression, such as a character past the closing brace,
            // fails the whole read.
            if (source.Index < template.Length)
                throw new InvalidExpressionException("Unexpected expression end", source, source.Index);
        }

        protected override IMarkupExpression CreateExpression()
        {
            return new BindingMarkupExpression(Name, target);
        }

        protected override IExpressionReader CreateChildExpressionReader(string name)
        {
            return new BindingMarkupExpressionReader(name, target.CreateChildTarget(name));
        }
    }
}
