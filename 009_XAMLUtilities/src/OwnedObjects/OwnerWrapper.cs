/*
 * Pairs any owner object with a value; both are freely settable.
 */
using System;

namespace XAMLUtilities.OwnedObjects
{
  public class OwnerWrapper
  {
    public object Owner { get; set; }
    public Object Value { get; set; }
  }
}
