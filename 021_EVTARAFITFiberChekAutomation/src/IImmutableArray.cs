using System.Collections.Generic;

namespace EVTARA.FIT.FiberChek.Automation
{
	/// <summary>
	/// Represents an IEnumerable with a known length.
	/// Because it is enumerable, it can be looped over like a List&lt;T&gt;.
	/// Because it has an Index operator, objects in the array can be accessed by index like an array.
	/// Because it is immutable, the objects in this collection cannot be added/removed/replaced;
	/// they are locked to the member fields specified by FiberChekPRO.
	/// However, the cast elements will expose additional properties and methods that may
	/// change values on the underlying FiberChekPRO object.
	/// </summary>
	/// <typeparam name="T"></typeparam>
	public interface IImmutableArray<T> : IEnumerable<T>
	{
		/// <summary>
		/// The element count. Valid indexes run from 0 to Length - 1.
		/// </summary>
		int Length { get; }
		T this[ int index ] { get; }
	}
}
