/*
 * Small helpers: Rect and Vector2 formatting with a shared numeric format string, a generic pair,
 * a list wrapper split into a read-only base and a writable subclass, and a value wrapper that
 * tracks whether it was assigned.
 */
using System.Collections.Generic;
using UnityEngine;

public static class Util
{
    /// <summary>
    /// fmt is passed to float.ToString for every component; e.g. "F1" gives (left:10.0, top:5.0,
    /// width:200.0, height:50.0).
    /// </summary>
    public static string ToString(Rect rect, string fmt)
    {
        return "(left:" + rect.x.ToString(fmt) +
            ", top:" + rect.y.ToString(fmt) +
            ", width:" + rect.width.ToString(fmt) +
            ", height:" + rect.height.ToString(fmt) + ")";
    }

    public static string ToString(Vector2 vec, string fmt)
    {
        return "(" + vec.x.ToString(fmt) +
            ", " + vec.y.ToString(fmt) + ")";
    }

    /// <summary>
    /// A struct, so each copy holds its own first and second.
    /// </summary>
    public struct Pair<T, U>
    {
        private T first;
        private U second;

        public Pair(T _first, U _second)
        {
            first = _first;
            second = _second;
        }

        public T First
        {
            get { return this.first; }
            set { this.first = value; }
        }

        public U Second
        {
            get { return this.second; }
            set { this.second = value; }
        }

        public override string ToString()
        {
            return "{first: " + first.ToString() +
                ", second: " + second.ToString() + "}";
        }
    }

    /// <summary>
    /// Read-only view: the indexer and Count have empty private setters, so only subclasses can
    /// fill the list, through managedList.
    /// </summary>
    public class ImmutableList<T>
    {
        protected System.Collections.Generic.List<T> managedList = new System.Collections.Generic.List<T>();

        public T this[int index]
        {
            get { return managedList[index]; }
            private set { }
        }

        public int Count
        {
            get { return managedList.Count; }
            private set { }
        }
    }

    /// <summary>
    /// Its indexer hides the base indexer, so writes work only through a MutableList&lt;T&gt;
    /// reference.
    /// </summary>
    public class MutableList<T> : ImmutableList<T>
    {
        public T this[int index]
        {
            get { return managedList[index]; }
            set { managedList[index] = value; }
        }

        public void Clear()
        {
            managedList.Clear();
        }

        public void Add(T item)
        {
            managedList.Add(item);
        }
    }

    /// <summary>
    /// Assigning a T through the implicit conversion marks the value set and clears pending; UnSet
    /// restores the shared default, and converting back yields the stored value.
    /// </summary>
    public struct Value<T> where T : new()
    {
        private T value;
        private bool isSet;
        private bool isPending;
        /// <summary>
        /// Static, so every Value&lt;T&gt; of the same T shares one default.
        /// </summary>
        private static T defaultValue;

        public void UnSet()
        {
            isSet = false;
            value = Value<T>.defaultValue;
        }

        public bool IsPending
        {
            get { return isPending; }
            set { isPending = value; }
        }

        public bool IsSet()
        {
            return isSet;
        }

        public static T DefaultValue
        {
            get { return Value<T>.defaultValue; }
            set { Value<T>.defaultValue = value; }
        }

        /// <summary>
        /// A Value&lt;T&gt; built with new() converts to default(T); after UnSet it converts to
        /// DefaultValue.
        /// </summary>
        public static implicit operator T(Value<T> param)
        {
            return param.value;
        }

        public static implicit operator Value<T>(T param)
        {
            Value<T> val = new Value<T>();
            val.value = param;
            val.isSet = true;
            val.isPending = false;
            return val;
        }
    }
}
