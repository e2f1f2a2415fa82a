/*
 * Shared persistence contracts for job and user data. They cover a separator choice, copy
 * interfaces with and without metadata, an internal XML round-trip contract that keeps its source
 * element, change-notifying fiber ID and user info interfaces with named custom fields, and a
 * store that loads and saves UserInfo.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Linq;

namespace EVTARA.FIT.FiberChek.Database
{
    /// <summary>
    /// Dot is 0, so it is the default separator, not None.
    /// </summary>
    public enum FieldSeparator
    {
        Dot,
        Dash,
        Underscore,
        Space,
        None
    }

    /// <summary>
    /// Extends ICopyable with Duplicate and a CopyFrom overload that takes an includeMetadata flag.
    /// The overload with the flag is the only one that lets the caller choose whether metadata is
    /// copied.
    /// </summary>
    public interface ICopyableWithMetadata<T> : ICopyable<T>
    {
        T Duplicate();

        void CopyFrom(T other, bool includeMetadata);
    }

    public interface ICopyable<T>
    {
        T Clone();

        void CopyFrom(T other);
    }

    /// <summary>
    /// Internal contract for converting to and from XElement. XSource keeps an element alongside
    /// the object, and UpdateXSource refreshes it.
    /// </summary>
    internal interface IFCProDBPersistable
    {
        XElement ToXElement();

        void FromXElement(XElement e);

        XElement XSource { get; set; }

        void UpdateXSource();
    }

    public interface IFiberID : INotifyPropertyChanged
    {
        string Name { get; set; }

        int Index { get; set; }

        int Increment { get; set; }
    }

    /// <summary>
    /// Besides the fixed string fields, custom fields are added, read, set and removed by name.
    /// GetCustomFieldNames lists the current names.
    /// </summary>
    public interface IUserInfo : INotifyPropertyChanged
    {
        string Company { get; set; }

        string Address { get; set; }

        string CompanyLogo { get; set; }

        string Customer { get; set; }

        string Location { get; set; }

        string Operator { get; set; }

        string OperatorID { get; set; }

        string JobID { get; set; }

        string CableID { get; set; }

        string ConnectorID { get; set; }

        string FiberIDName { get; set; }

        string JobComments { get; set; }

        string TraySlot { get; set; }

        IFiberID FiberID { get; }

        InfoField FieldSeparatorField { get; }

        IEnumerable<string> GetCustomFieldNames();

        string GetCustomFieldValue(string fieldName);

        void SetCustomFieldValue(string fieldName, string fieldValue);

        void AddCustomField(string fieldName, string fieldValue);

        void RemoveCustomField(string fieldName);
    }

    public interface IUserInfoStore
    {
        UserInfo GetUserInfo();

        void PutUserInfo(UserInfo userInfo);
    }
}
