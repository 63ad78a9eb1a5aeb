/*
 * Pairs a source item with the target produced from it, so later stages such as the staging
 * reporter can reach both. The static TransformedItem.Create lets the compiler infer both type
 * arguments, so callers need not name them at the constructor.
 */
using System.Diagnostics.CodeAnalysis;

namespace Prinerio.Storefront.Connector
{
    public class TransformedItem<TSource, TTarget>
    {
        private readonly TSource _source;
        private readonly TTarget _target;

        public TransformedItem(TSource source, TTarget target)
        {
            _source = source;
            _target = target;
        }

        public TSource Source
        {
            get { return _source; }
        }

        public TTarget Target
        {
            get { return _target; }
        }
    }

    [SuppressMessage("StyleCop.CSharp.MaintainabilityRules", "SA1402:FileMayOnlyContainASingleClass", Justification = "Same name of class.")]
    public static class TransformedItem
    {
        public static TransformedItem<TSource, TTarget> Create<TSource, TTarget>(TSource source, TTarget target)
        {
            return new TransformedItem<TSource, TTarget>(source, target);
        }
    }
}
