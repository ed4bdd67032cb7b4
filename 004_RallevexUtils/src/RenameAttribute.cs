/*
 * Pairs an old name with a new name on a property. Several can be applied to one property, and the
 * names are stored as given.
 */
using System;

namespace Rallevex.Utils
{
  [AttributeUsage(AttributeTargets.Property, AllowMultiple=true)]
  public sealed class RenameAttribute : Attribute
  {
    public RenameAttribute(string oldName, string newName)
    {
      mOldName = oldName;
      mNewName = newName;
    }

    public string NewName
    {
        get { return mNewName; }
    }

    public string OldName
    {
        get { return mOldName; }
    }

    private readonly string mOldName;
    private readonly string mNewName;
  }
}
