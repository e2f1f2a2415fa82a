/*
 * Filters log events with a tree of queries. Each node either matches its text against an event's
 * rendered fields or evaluates a compiled Flee expression, then combines that result with its
 * enabled, valid children using AND or OR. Setting Query, MatchAnyText or UseRegex recompiles the
 * node through update(), which sets IsValid and raises Updated. Updated passes from each child to
 * its parent through child_Updated, so a listener on the root hears any change in the tree. Nodes
 * can be deep-copied, or read from and written to an IObjectMap.
 */
using System;
using System.Reflection;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.ComponentModel;
using EVTARA.FIT.SST;
using EVTARA.FIT.SST.MCOSST;
using Flee.PublicTypes;
using log4net.Core;

namespace EVTARA.FIT.Logging.Viewer
{
	public class LoggingEventQuery : INotifyPropertyChanged, IObjectMappable
	{
		public event PropertyChangedEventHandler PropertyChanged;
		private void NotifyPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}

		public event Action Updated;
		
		/// <summary>
		/// Owner object of the Flee expression context. The compiled expression reads the event
		/// through field e, and MatchesLocal sets that field just before each evaluation, so one
		/// compiled expression serves every event.
		/// </summary>
		internal class FLEEHelper
		{
			public LoggingEventVM e;
		}

		private FLEEHelper _fleeHelper = new FLEEHelper();
		private IDynamicExpression _expresion;
		private LoggingEventVM e;
		private string _query;
		private string _transformedQuery;
		private bool _matchAnyText = true;
		private bool _isValid;
		private bool _useRegex;
		private bool _isEnabled = true;
		private Regex _matchAnyTextRegex;
		private BooleanOperator _childrenOperator = BooleanOperator.AND;
		private ObservableCollection<LoggingEventQuery> _children = new ObservableCollection<LoggingEventQuery>();

		public LoggingEventQuery(string query)
		{
			_children.CollectionChanged += children_CollectionChanged;
			this.Query = query;
		}

		/// <summary>
		/// Each child is cloned and subscribed by hand before the CollectionChanged handler is
		/// attached, so these additions are not subscribed twice and raise no Updated. Query is set
		/// last so that update() compiles against the copied flags.
		/// </summary>
		public LoggingEventQuery(LoggingEventQuery other)
		{
			this._matchAnyText = other.MatchAnyText;
			this._useRegex = other.UseRegex;
			this._isEnabled = other.IsEnabled;
			this._childrenOperator = other.ChildrenOperator;
			foreach (var child in other.Children)
			{
				var _newChild = new LoggingEventQuery(child);
				_newChild.Updated += child_Updated;
				_children.Add(_newChild);
			}
			_children.CollectionChanged += children_CollectionChanged;
			this.Query = other.Query;
		}

		public LoggingEventQuery() : this("")
		{ }
		
		public bool Matches(LoggingEvent loggingEvent)
		{
			return true;
		}

		/// <summary>
		/// A node matches only if it is valid, its own test passes and its children pass under
		/// ChildrenOperator. For example, with OR and children A and B, an event needs the local
		/// test plus either A or B.
		/// </summary>
		public bool Matches(LoggingEventVM loggingEvent)
		{
			if (!_isValid)
				return false;
			
			if (!MatchesLocal(loggingEvent))
				return false;

			if (_childrenOperator == BooleanOperator.AND)
			{
				if (!MatchesChildrenAND(loggingEvent))
					return false;
			}
			else
			{
				if (!MatchesChildrenOR(loggingEvent))
					return false;
			}
			return true;
		}

		private bool MatchesLocal(LoggingEventVM loggingEvent)
		{
			if (!_isValid)
				return false;
			if (_matchAnyText)
			{
				// Passes if the pattern matches any one of the nine rendered fields.
				if (!(_matchAnyTextRegex.IsMatch(loggingEvent.RenderedMessage) ||
					  _matchAnyTextRegex.IsMatch(loggingEvent.RenderedMethod) ||
					  _matchAnyTextRegex.IsMatch(loggingEvent.RenderedException) ||
					  _matchAnyTextRegex.IsMatch(loggingEvent.RenderedTime) ||
					  _matchAnyTextRegex.IsMatch(loggingEvent.RenderedFile) ||
					  _matchAnyTextRegex.IsMatch(loggingEvent.RenderedType) ||
					  _matchAnyTextRegex.IsMatch(loggingEvent.RenderedLine) ||
					  _matchAnyTextRegex.IsMatch(loggingEvent.RenderedLogger) ||
					  _matchAnyTextRegex.IsMatch(loggingEvent.RenderedThread)))
					return false;
			}
			else
			{
				if (_expresion == null)
					return false;
				// The compiled expression reads this field, so it must be set before Evaluate.
				_fleeHelper.e = loggingEvent;
				if (!(bool)_expresion.Evaluate())
					return false;
			}

			return true;
		}

		private bool MatchesChildrenAND(LoggingEventVM loggingEvent)
		{
			// Invalid or disabled children are skipped, so they never reject an event; with none
			// left the result is true.
			foreach (var query in _children.Where(q => q.IsValid && q.IsEnabled))
			{
				if (!query.Matches(loggingEvent))
					return false;
			}
			return true;
		}

		private bool MatchesChildrenOR(LoggingEventVM loggingEvent)
		{
			var validEnabledChildren = _children.Where(q => q.IsValid && q.IsEnabled).ToList();
			// With no active children, OR does not reject, so such a node behaves like a leaf.
			if (validEnabledChildren.Count == 0)
				return true;
			foreach (var query in validEnabledChildren)
			{
				if (query.Matches(loggingEvent))
					return true;
			}
			return false;
		}

		public string Query
		{
			get { return _query; }
			set
			{
				if (_query != value)
				{
					_query = value;
					NotifyPropertyChanged("Query");
					update();
				}
			}
		}

		public bool IsValid
		{
			get { return _isValid; }
			private set
			{
				if (_isValid != value)
				{
					_isValid = value;
					NotifyPropertyChanged("IsValid");
				}
			}
		}

		public bool MatchAnyText
		{
			get { return _matchAnyText; }
			set
			{
				if (_matchAnyText != value)
				{
					_matchAnyText = value;
					NotifyPropertyChanged("MatchAnyText");
					update();
				}
			}
		}

		public bool UseRegex
		{
			get { return _useRegex; }
			set
			{
				if (_useRegex != value)
				{
					_useRegex = value;
					NotifyPropertyChanged("UseRegex");
					update();
				}
			}
		}

		public bool IsEnabled
		{
			get { return _isEnabled; }
			set
			{
				if (_isEnabled != value)
				{
					_isEnabled = value;
					NotifyPropertyChanged("IsEnabled");
					// Enabling does not change the compiled pattern, so only Updated is raised,
					// letting listeners re-filter.
					if (Updated != null)
						Updated();
				}
			}
		}

		/// <summary>
		/// An empty LoggingEventQuery is a query string of "" that has no children,
		/// or it has children that are themselves empty.
		/// </summary>
		public bool IsEmpty
		{
			// Only enabled, valid children are checked, and a whitespace-only query counts as
			// empty.
			get 
			{
				if (!string.IsNullOrWhiteSpace(_query))
					return false;
				
				foreach (var child in _children.Where(q => q.IsEnabled && q.IsValid))
				{
					if (!child.IsEmpty)
						return false;
				}
				return true;
			}
		}

		public BooleanOperator ChildrenOperator
		{
			get { return _childrenOperator; }
			set
			{
				if (_childrenOperator != value)
				{
					_childrenOperator = value;
					NotifyPropertyChanged("ChildrenOperator");
					if (Updated != null)
						Updated();
				}
			}
		}

		public ObservableCollection<LoggingEventQuery> Children
		{
			get
			{
				return _children;
			}
		}

		private void update()
		{
			// In text mode without UseRegex, the query is wrapped for Wildcard with IgnoreCase;
			// for example, "err" becomes "*err*". With UseRegex, the text is compiled as a Regex
			// with no options.
			if (_matchAnyText)
			{
				try
				{
					if (_useRegex)
						_matchAnyTextRegex = new Regex(_query);
					else
						_matchAnyTextRegex = new Wildcard("*" + _query + "*", RegexOptions.IgnoreCase);
					IsValid = true;
				}
				catch (Exception err)
				{
					// A bad pattern leaves IsValid false, so Matches rejects every event until the
					// query or flags change.
					Console.WriteLine(err.Message);
					IsValid = false;
				}
			}
			else
			{
				// In expression mode, the rewritten query is compiled by Flee with owner member
				// access that includes non-public members, which lets the expression reach the
				// helper's field e.
				_transformedQuery = LoggingEventQueryBuilder.TransformQueryString(_query, _useRegex);
				try
				{
					var exprContext = new ExpressionContext(_fleeHelper);
					exprContext.Imports.ImportBuiltinTypes();
					exprContext.Imports.AddType(typeof(QueryBuilder));
					exprContext.Imports.AddType(typeof(LoggingEventVM));
					exprContext.Imports.AddType(typeof(Level));
					exprContext.Imports.AddType(typeof(FLEEHelper));
					exprContext.Options.OwnerMemberAccess = BindingFlags.Public | BindingFlags.NonPublic;
					_expresion = exprContext.CompileDynamic(_transformedQuery);
					IsValid = true;
				}
				catch (Exception err)
				{
					Console.WriteLine(err.Message);
					Console.WriteLine("Tranformed query \"{0}\"", _transformedQuery);
					IsValid = false;
				}
			}

			// Raised after both success and failure, so listeners re-filter even when the query
			// has just become invalid.
			if (Updated != null)
				Updated();
		}

		private void children_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			// Handlers follow the items: removed children are detached and added ones attached,
			// then Updated reports the change.
			if (e != null && e.OldItems != null)
			{
				foreach (LoggingEventQuery query in e.OldItems.OfType<LoggingEventQuery>())
					query.Updated -= child_Updated;
			}

			if (e != null && e.NewItems != null)
			{
				foreach (LoggingEventQuery query in e.NewItems.OfType<LoggingEventQuery>())
					query.Updated += child_Updated;
			}
			if (Updated != null)
				Updated();
		}

		private void child_Updated()
		{
			if (Updated != null)
				Updated();
		}

		#region IObjectMappable

		/// <summary>
		/// Uses the same order as the copy constructor: flags and children first, then Query, whose
		/// setter compiles the node.
		/// </summary>
		public LoggingEventQuery(IObjectMap map)
		{
			_matchAnyText = map.GetBool("MatchAnyText");
			_useRegex = map.GetBool("UseRegex");
			_isEnabled = map.GetBool("IsEnabled");
			_childrenOperator = (BooleanOperator)map.GetInt("ChildrenOperator");
			foreach (var loggingEventQueryMap in map.GetCollection<LoggingEventQuery>("Children"))
			{
				var _newChild = new LoggingEventQuery(loggingEventQueryMap);
				_newChild.Updated += child_Updated;
				_children.Add(_newChild);
			}
			_children.CollectionChanged += children_CollectionChanged;
			this.Query = map.GetString("Query");
		}

		/// <summary>
		/// Keys match the IObjectMap constructor, and ChildrenOperator is stored as its int value.
		/// </summary>
		public void MapTo(IObjectMap map)
		{
			map.SetString("Query", _query);
			map.SetBool("MatchAnyText", _matchAnyText);
			map.SetBool("UseRegex", _useRegex);
			map.SetBool("IsEnabled", _isEnabled);
			map.SetInt("ChildrenOperator", (int)_childrenOperator);
			map.SetCollection<LoggingEventQuery>("Children", _children);
		}

		#endregion
	}
}
