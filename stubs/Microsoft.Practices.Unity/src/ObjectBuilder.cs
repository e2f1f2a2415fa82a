// Stand-in for the ObjectBuilder2 build pipeline of Unity 2 (Microsoft.Practices.ObjectBuilder2): build keys,
// builder contexts, strategies run stage by stage, recovery on failure, policy and lifetime lists.
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.Practices.Unity;

namespace Microsoft.Practices.ObjectBuilder2
{
    /// <summary>
    /// A type and an optional name: what is asked of the container.
    /// </summary>
    public sealed class NamedTypeBuildKey
    {
        public NamedTypeBuildKey(Type type, string name)
        {
            Type = type;
            Name = string.IsNullOrEmpty(name) ? null : name;
        }

        public NamedTypeBuildKey(Type type) : this(type, null) { }

        public Type Type { get; private set; }
        public string Name { get; private set; }

        public override bool Equals(object obj)
        {
            var other = obj as NamedTypeBuildKey;
            return other != null && other.Type == Type && other.Name == Name;
        }

        public override int GetHashCode()
        {
            return (Type == null ? 0 : Type.GetHashCode()) ^ (Name == null ? 0 : Name.GetHashCode() * 31);
        }

        public override string ToString()
        {
            return string.Format("Build Key[{0}, {1}]", Type, Name ?? "null");
        }
    }

    /// <summary>
    /// Something to undo when a build-up throws.
    /// </summary>
    public interface IRequiresRecovery
    {
        void Recover();
    }

    public interface IRecoveryStack
    {
        void Add(IRequiresRecovery recovery);
        int Count { get; }
        void ExecuteRecovery();
    }

    public class RecoveryStack : IRecoveryStack
    {
        readonly Stack<IRequiresRecovery> _items = new Stack<IRequiresRecovery>();

        public void Add(IRequiresRecovery recovery)
        {
            if (recovery == null) throw new ArgumentNullException("recovery");
            _items.Push(recovery);
        }

        public int Count { get { return _items.Count; } }

        public void ExecuteRecovery()
        {
            while (_items.Count > 0)
            {
                _items.Pop().Recover();
            }
        }
    }

    /// <summary>
    /// The policies of one container: type mappings, lifetime managers and constructor choices, keyed by build
    /// key; lookups fall back to the parent container's list.
    /// </summary>
    public interface IPolicyList
    {
        IPolicyList Parent { get; }
    }

    /// <summary>
    /// Objects whose lifetime ends with the container (lifetime managers, child containers).
    /// </summary>
    public interface ILifetimeContainer : IEnumerable<object>, IDisposable
    {
        void Add(object item);
        bool Contains(object item);
        void Remove(object item);
        int Count { get; }
    }

    public class LifetimeContainer : ILifetimeContainer
    {
        readonly List<object> _items = new List<object>();

        public int Count { get { lock (_items) return _items.Count; } }

        public void Add(object item) { lock (_items) _items.Add(item); }

        public bool Contains(object item) { lock (_items) return _items.Contains(item); }

        public void Remove(object item) { lock (_items) _items.Remove(item); }

        /// <summary>
        /// Disposes the disposable items, last added first.
        /// </summary>
        public void Dispose()
        {
            object[] items;
            lock (_items)
            {
                items = _items.ToArray();
                _items.Clear();
            }
            for (int i = items.Length - 1; i >= 0; --i)
            {
                var disposable = items[i] as IDisposable;
                if (disposable != null) disposable.Dispose();
            }
        }

        public IEnumerator<object> GetEnumerator()
        {
            lock (_items) return ((IEnumerable<object>)_items.ToArray()).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public interface IBuilderStrategy
    {
        void PreBuildUp(IBuilderContext context);
        void PostBuildUp(IBuilderContext context);
        void PreTearDown(IBuilderContext context);
        void PostTearDown(IBuilderContext context);
    }

    public abstract class BuilderStrategy : IBuilderStrategy
    {
        public virtual void PreBuildUp(IBuilderContext context) { }
        public virtual void PostBuildUp(IBuilderContext context) { }
        public virtual void PreTearDown(IBuilderContext context) { }
        public virtual void PostTearDown(IBuilderContext context) { }
    }

    /// <summary>
    /// Strategies grouped by stage; a child container's chain runs its parent's strategies of a stage first.
    /// </summary>
    public class StagedStrategyChain<TStageEnum>
    {
        readonly StagedStrategyChain<TStageEnum> _inner;
        readonly List<IBuilderStrategy>[] _stages;

        public StagedStrategyChain() : this(null) { }

        public StagedStrategyChain(StagedStrategyChain<TStageEnum> innerChain)
        {
            _inner = innerChain;
            _stages = new List<IBuilderStrategy>[Enum.GetValues(typeof(TStageEnum)).Length];
            for (int i = 0; i < _stages.Length; ++i) _stages[i] = new List<IBuilderStrategy>();
        }

        public void Add(IBuilderStrategy strategy, TStageEnum stage)
        {
            lock (_stages) _stages[Convert.ToInt32(stage)].Add(strategy);
        }

        public void AddNew<TStrategy>(TStageEnum stage) where TStrategy : IBuilderStrategy, new()
        {
            Add(new TStrategy(), stage);
        }

        public void Clear()
        {
            lock (_stages) foreach (var s in _stages) s.Clear();
        }

        /// <summary>
        /// The strategies in the order they run.
        /// </summary>
        public List<IBuilderStrategy> MakeStrategyChain()
        {
            var result = new List<IBuilderStrategy>();
            for (int i = 0; i < _stages.Length; ++i) FillStage(i, result);
            return result;
        }

        void FillStage(int stage, List<IBuilderStrategy> result)
        {
            if (_inner != null) _inner.FillStage(stage, result);
            lock (_stages) result.AddRange(_stages[stage]);
        }
    }

    /// <summary>
    /// The state of one build-up: what was asked, what it maps to, the object made so far.
    /// </summary>
    public interface IBuilderContext
    {
        object Existing { get; set; }
        NamedTypeBuildKey OriginalBuildKey { get; }
        NamedTypeBuildKey BuildKey { get; set; }
        bool BuildComplete { get; set; }
        IPolicyList PersistentPolicies { get; }
        ILifetimeContainer Lifetime { get; }
        IRecoveryStack RecoveryStack { get; }
        object NewBuildUp(NamedTypeBuildKey newBuildKey);
    }
}
