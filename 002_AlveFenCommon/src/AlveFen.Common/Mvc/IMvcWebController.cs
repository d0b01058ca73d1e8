/*
 * A controller contract with one operation: navigating to a given URI.
 */
using System;

namespace AlveFen.Common.Mvc {
  public interface IMvcWebController {
    void Navigate(Uri url);
  }
}
