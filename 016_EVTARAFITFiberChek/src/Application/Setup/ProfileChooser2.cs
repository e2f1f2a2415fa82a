/*
 * Extends a two-list chooser of inspection profiles. Copying and moving between the sides, and
 * whether items can move up or down, are handed to event subscribers. A copy returns whatever
 * Value the subscribers put in the query args, or null when no one subscribes. After any reorder
 * within a list, each profile's SortIndex is rewritten to match its position. Profiles are
 * compared by reference, so two equal-looking profiles are still different items.
 */
using System;
using System.Collections.Generic;
using EVTARA.FIT.Applications;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek.Microscopes;
using EVTARA.FIT.FiberChek.Profiles;

namespace EVTARA.FIT.FiberChek.Application.Setup
{
    public class ProfileChooser2 : LeftRightChooser<InspectionProfile>, IDisposable
    {
        #region Delegates, events, etc
        public event EventHandler<QueryEventArgs<InspectionProfile>> OnCopyLeft;
        public event EventHandler<QueryEventArgs<InspectionProfile>> OnCopyRight;

        public event EventHandler<DotNetCommons.EventArgs<InspectionProfile>> OnMoveLeft;
        public event EventHandler<DotNetCommons.EventArgs<InspectionProfile>> OnMoveRight;

        public event EventHandler<QueryEventArgs<bool?>> QueryCanMoveUp;
        public event EventHandler<QueryEventArgs<bool?>> QueryCanMoveDown;
        #endregion

        private bool _disposed;
        private MicroscopeType _microscopeType = MicroscopeType.FCQ200;        

        /// <summary>
        /// Both item sources start as null and are filled in later through the base class.
        /// </summary>
        public ProfileChooser2() : base(default(IEnumerable<InspectionProfile>), default(IEnumerable<InspectionProfile>), DotNetCommons.Collections.ReferenceEqualityComparer<InspectionProfile>.Instance)
        {
        }

        public MicroscopeType SelectedMicroscopeType
        {
            get { return _microscopeType; }
            set
            {
                if (_microscopeType != value)
                {
                    _microscopeType = value;
                    NotifyPropertyChanged("SelectedMicroscopeType");
                }
                
            }
        }

        /// <summary>
        /// Handlers run in turn on the same args, so if several are attached, the last Value
        /// written is the copy returned.
        /// </summary>
        protected override InspectionProfile DoCopyLeft(InspectionProfile source)
        {
            if (OnCopyLeft != null)
            {
                QueryEventArgs<InspectionProfile> args = new QueryEventArgs<InspectionProfile>(source);
                OnCopyLeft(this, args);
                return args.Value;
            }

            return null;
        }

        protected override InspectionProfile DoCopyRight(InspectionProfile source)
        {
            if (OnCopyRight != null)
            {
                QueryEventArgs<InspectionProfile> args = new QueryEventArgs<InspectionProfile>(source);
                OnCopyRight(this, args);
                return args.Value;
            }

            return null;
        }

        protected override void MoveLeftImpl()
        {
            // Base move first, then the event with the left-side selection as it stands after the
            // move.
            base.MoveLeftImpl();
            if (OnMoveLeft != null)
                OnMoveLeft(this, new DotNetCommons.EventArgs<InspectionProfile>(LeftSelectedItem));
        }

        protected override void MoveRightImpl()
        {
            base.MoveRightImpl();
            if (OnMoveRight != null)
                OnMoveRight(this, new DotNetCommons.EventArgs<InspectionProfile>(RightSelectedItem));
        }

        /// <summary>
        /// A subscriber can force the answer with true or false, or leave Value null to fall back
        /// to the base rule.
        /// </summary>
        protected override bool CanMoveDown()
        {
            if (QueryCanMoveDown != null)
            {
                QueryEventArgs<bool?> args = new QueryEventArgs<bool?>();
                QueryCanMoveDown(this, args);
                if (args.Value != null)
                    return args.Value.Value;
            }
            return base.CanMoveDown();
        }

        protected override bool CanMoveUp()
        {
            if (QueryCanMoveUp != null)
            {
                QueryEventArgs<bool?> args = new QueryEventArgs<bool?>();
                QueryCanMoveUp(this, args);
                if (args.Value != null)
                    return args.Value.Value;
            }
            return base.CanMoveUp();
        }

        protected override void MoveUpImpl()
        {
            base.MoveUpImpl();

            // A right-side selection takes priority; the left list is renumbered only when nothing
            // on the right is selected.
            if (RightSelectedItem != null)
                ApplyRightSortIndices();

            else if (LeftSelectedItem != null)            
                ApplyLeftSortIndices();            
        }

        protected override void MoveDownImpl()
        {
            base.MoveDownImpl();

            if (RightSelectedItem != null)
                ApplyRightSortIndices();

            else if (LeftSelectedItem != null)            
                ApplyLeftSortIndices();            
        }

        /// <summary>
        /// Numbers items by list position, so a three-item list gets indices 0, 1 and 2.
        /// </summary>
        public void ApplyRightSortIndices()
        {          
            for (int i = 0; i < _rightItems.Count; i++)
            {
                _rightItems[i].SortIndex = i;
            }
        }

        public void ApplyLeftSortIndices()
        {          
            for (int i = 0; i < _leftItems.Count; i++)
            {
                _leftItems[i].SortIndex = i;
            }
        }

        #region IDisposable Members

        public void Dispose()
        {
            // Repeated calls do nothing once the flag is set; the first call empties both lists.
            if (_disposed)
                return;

            _disposed = true;

            _leftItems.Clear();            
            _rightItems.Clear();
        }

        #endregion
    }
}
