/*
 * Declares an attribute that can be placed on almost any code element, several times per element,
 * and is not inherited. It carries three boolean settings and a text Tag. The constructor sets
 * every boolean to true and Tag to a resource string, and callers can overwrite each through its
 * property.
 */
using System;
using System.Runtime.InteropServices;

/// <summary>
/// AllowMultiple permits repeated use on one element. Inherited = false keeps derived classes from
/// picking it up.
/// </summary>
[AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Event | AttributeTargets.Interface | AttributeTargets.Parameter | AttributeTargets.Delegate, AllowMultiple = true, Inherited = false)]
[ComVisible(true)]
internal sealed class MultiTargetAttribute : Attribute
{
    private bool active;
    private bool tracked;
    private string tag;
    private bool marked;
    public MultiTargetAttribute()
    {
        active = true;
        tracked = true;
        tag = ResourceStrings.GetString(-1958816792);
        marked = true;
    }
    public bool Active
    {
        get
        {
            return active;
        }
        set
        {
            active = value;
        }
    }
    public bool Tracked
    {
        get
        {
            return tracked;
        }
        set
        {
            tracked = value;
        }
    }
    public string Tag
    {
        get
        {
            return tag;
        }
        set
        {
            tag = value;
        }
    }
    public bool Marked
    {
        get
        {
            return marked;
        }
        set
        {
            marked = value;
        }
    }
}
