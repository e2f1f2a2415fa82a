/*
 * Defines the connector document: the connector test, its grid of cells, and the selected fiber as
 * an index, column and row. Only CurrentIndex and SetCurrentPosition change the selection; changes
 * are reported through INotifyPropertyChanged.
 */
namespace EVTARA.FIT.FiberChek.Application.Inspection
   {
   #region Using Directives

   using System;
   using System.ComponentModel;
   using EVTARA.FIT.FiberChek.Measurement;

   #endregion // Using Directives

   public interface IConnectorDocumentModel : IEndfaceDocumentModel, INotifyPropertyChanged
      {
      IConnectorTest ConnectorTest
         {
         get;
         }

      IRibbonConnectorCell[,] Cells
         {
         get;
         }

      Int32 CurrentColumn
         {
         get;
         }

      Int32 CurrentRow
         {
         get;
         }

      Int32 CurrentIndex
         {
         get;
         set;
         }

      void SetCurrentPosition(Int32 column, Int32 row);

      Boolean IsLoading
         {
         get;
         }
      }
   }
