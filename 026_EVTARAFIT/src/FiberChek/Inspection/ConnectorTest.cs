/*
 * Holds the per-fiber cell states and overall pass/fail of a multi-fiber connector inspection, and
 * hands out each fiber's images on demand. Three constructors fill the states from live fiber
 * images, from states stored in a result collection's aux info, or from the microscope's last
 * connector states plus the first result. GetFiber checks the in-memory slot, then the result
 * collection, then the microscope, caching what it finds. UnloadAllFibers empties the slots so
 * later calls reload them. The connector image is fetched from the device at most once after a
 * success, and is not retried after a failure.
 */
using System.Collections.Generic;
using System.Linq;
using EVTARA.FIT.FiberChek.Measurement;
using EVTARA.FIT.FiberChek.Connectors;
using EVTARA.FIT.FiberChek.Inspection.Reports;
using EVTARA.FIT.FiberChek.Microscopes;
using System.Collections.ObjectModel;

namespace EVTARA.FIT.FiberChek.Inspection
{
  public class ConnectorTest : IConnectorTest
  {
    private int _fiberCount;
    private IList<IFiberImage> _fibers;
    private InspectionResultCollection _resultCollection;
    /// <summary>
    /// Only the device constructor can turn this off; the ConnectorImage getter checks it before
    /// asking the device.
    /// </summary>
    private bool _enableConnectorImage = true;
    private SCFMicroscope _device;

    private IConnectorImage _connectorImage;
    /// <summary>
    /// Set when a device fetch fails, so later getter calls return null without asking the device
    /// again.
    /// </summary>
    private bool _connectorImageFailed;

    public ConnectorTest(IList<IFiberImage> fibers, IConnectorDefinition connDef)
    {
      _fibers = new List<IFiberImage>(fibers);
      _fiberCount = fibers.Count;
      // Null entries and fibers whose result is unknown (null) do not count as failures; a single
      // explicit false makes the whole connector fail.
      if(fibers.Any(f=>f != null && f.PassFailResult == false))
        PassFailResult = false;
      else
        PassFailResult = true;  // use true even if pass condition is not calculable
      ConnectorDefinition = connDef;

      List<RibbonConnectorCellState> states = new List<RibbonConnectorCellState>();
      foreach(IFiberImage f in fibers)
      {
        RibbonConnectorCellState cellState = RibbonConnectorCellState.NotFound;
        // A null fiber stays NotFound. A fiber that is an inspection maps a null result to Error,
        // true to Pass and false to Fail. An image without an inspection is Captured.
        if(f != null)
        {
          IFiberInspection inspection = f as IFiberInspection;
          if(inspection != null)
          {
            if(inspection.PassFailResult == null)
              cellState = RibbonConnectorCellState.Error;
            else
              cellState = inspection.PassFailResult.Value ? RibbonConnectorCellState.Pass : RibbonConnectorCellState.Fail;
          }
          else
          {
            cellState = RibbonConnectorCellState.Captured;
          }
        }
        states.Add(cellState);
      }
      FiberStates = new ReadOnlyCollection<RibbonConnectorCellState>(states);

    }

    public ConnectorTest(InspectionResultCollection results, IConnectorDefinition connDef, IConnectorImage connectorImage=null)
    {
      // The fiber count comes from the definition, and one stored state is read per index from the
      // "FiberStates" property list, e.g. indexes 0 to 11 for a 12-fiber definition.
      _fiberCount = connDef.Fibers.Count;
      _resultCollection = results;
      _fibers = new List<IFiberImage>(_fiberCount);
      ConnectorDefinition = connDef;
      
      List<RibbonConnectorCellState> states = new List<RibbonConnectorCellState>();
      PassFailResult = true;  // force to true when result is cached until determined otherwise by a fail fiber
      EVTARA.FIT.SST.IPropertyList fiberProps = results.AuxInfo.GetPropertyList("FiberStates");
      for (int i = 0; i < _fiberCount; i++)
      {
        // Slots start empty; GetFiber fills them from the result collection the first time each is
        // asked for.
        _fibers.Add(null);
        RibbonConnectorCellState state = (RibbonConnectorCellState)fiberProps.GetInt(i);
        states.Add(state);
        if (state == RibbonConnectorCellState.Fail)
          PassFailResult = false;  // overall fail if any fail
      }
      FiberStates = new ReadOnlyCollection<RibbonConnectorCellState>(states);

      _connectorImage = connectorImage;  // OK if null. Image will be obtain on an as-needed basis
    }

    public ConnectorTest(InspectionResultCollection results, IConnectorDefinition connDef, CombinedInspectionResult firstResult, SCFMicroscope device, bool enableConnectorImage = true)
    {
      _fiberCount = connDef.Fibers.Count;
      _resultCollection = results;
      _fibers = new List<IFiberImage>(_fiberCount);
      _device = device;
      _enableConnectorImage = enableConnectorImage;
      ConnectorDefinition = connDef;

      RibbonConnectorCellState[] firstResultFiberStates = device.GetLastConnectorFiberStates();
      List<RibbonConnectorCellState> states = new List<RibbonConnectorCellState>();
      PassFailResult = true;  // assume pass until proven otherwise

      // States and slots are sized from the device's array, while FiberCount still reports the
      // definition's fiber count.
      for (int i = 0; i < firstResultFiberStates.Length; i++)
      {
        _fibers.Add(null);
        RibbonConnectorCellState state = firstResultFiberStates[i];
        states.Add(state);
        if (state == RibbonConnectorCellState.Fail)
          PassFailResult = false;
      }
      FiberStates = new ReadOnlyCollection<RibbonConnectorCellState>(states);

      // we are on the PassFail screen, it is the results tile we have, cache that as the result for the first viewable fiber
      int firstViewableIndex = 0;
      // Picks the first viewable state, falling back to index 0 if none is viewable; e.g. states
      // NotFound, Pass, Fail give index 1.
      for (int i = 0; i < states.Count; i++)
      {
        if (states[i].IsViewable())
        {
          firstViewableIndex = i;
          break;
        }
      }
      // The given result is both put in the slot and stored in the collection, so GetFiber for
      // that index makes no device call.
      _fibers[firstViewableIndex] = new FiberInspection(firstResult);
      _resultCollection.Set(firstViewableIndex, firstResult);
    }

    #region IConnectorTest Members

    public string Label { get { return ConnectorID; } set { ConnectorID = value; } }
    
    public string ConnectorID { get; set; }
    
    public bool? PassFailResult { get; private set; }
    
    public IConnectorDefinition ConnectorDefinition { get; private set; }
    
    public int FiberCount { 
      get { return _fiberCount; } 
    }

    public IFiberImage GetFiber(int index)
    {
      // Non-viewable cells count as loaded, so they are never fetched and their slot, normally
      // null, is returned as is.
      if (!IsFiberLoaded(index) && _resultCollection != null)
      {
        // try to get cached result
        CombinedInspectionResult result = _resultCollection.Get(index);
        
        if (result == null && _device != null)
        {
          // fetch from microscope 
          if (_device.GetConnectorFiberTest(index, out result, 5000) && result != null)
            _resultCollection.Set(index, result); // cache it 
        }

        // If nothing was found, the slot stays null and the next call tries the lookup again.
        if (result != null)
          _fibers[index] = new FiberInspection(result);
      }
      return _fibers[index];
    }

    public bool IsFiberLoaded(int index)
    {
      if (!FiberStates[index].IsViewable())
        return true;
      
      return _fibers[index] != null;
    }

    public void UnloadAllFibers()
    {
      for (int i=0; i<_fibers.Count; i++)
        _fibers[i] = null; // IFiberImage will keep track of used resources

      // Only the constructors that take a result collection set it; with the fiber-list
      // constructor this step is skipped.
      if (_resultCollection != null)
        _resultCollection.ClearCurrentItemResult();
    }

    public ReadOnlyCollection<RibbonConnectorCellState> FiberStates { get; private set; }

    public IConnectorImage ConnectorImage
    {
      get 
      {
        // Needs a device that supports connector images. Only the device constructor sets one, so
        // with the other constructors this returns whatever image was supplied, or null.
        if (_enableConnectorImage && _connectorImage == null && !_connectorImageFailed && _device != null && _device.SupportsConnectorImage)
        {
          // A false return marks the failure so the fetch is not repeated; whatever image the
          // device wrote to the out value is still returned.
          _connectorImageFailed = !_device.GetConnectorImage(out _connectorImage, 5000); 
        }
        return _connectorImage;
      }
    }
    #endregion

  }
}
