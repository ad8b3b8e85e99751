/*
 * Carries a sort field name and direction flag, which QueryBuilder appends after the base sort
 * entries.
 */
using System;

namespace ValvaRo.Search.Utilities {

  public class SortEventArgs : EventArgs {
    public SortEventArgs(string fieldName, bool reversed) {
      FieldName = fieldName;
      Reversed = reversed;
    }
    public string FieldName { get; set; }
    public bool Reversed { get; set; }
  }
}
