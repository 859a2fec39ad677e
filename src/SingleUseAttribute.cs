/*
 * Attribute allowed once per assembly. It holds a constructor-supplied flag, read through GetFlag,
 * and a settable Required value that starts true.
 */
using System;
using System.Runtime.InteropServices;

[ComVisible(true)]
[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = false, Inherited = false)]
internal sealed class SingleUseAttribute : Attribute
{
    private bool flag;
    private bool required;
    public SingleUseAttribute(bool value)
    {
        flag = value;
        required = true;
    }
    public bool GetFlag()
    {
        return flag;
    }
    public bool Required
    {
        get
        {
            return required;
        }
        set
        {
            required = value;
        }
    }
}
