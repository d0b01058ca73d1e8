/*
 * Declares one method taking a list of argument strings, returning bool.
 */
using System.Collections.Generic;

namespace Microsoft.Shell
{
  public interface ISingleInstanceApp
  {
    bool SignalExternalCommandLineArgs( IList<string> args );
  }
}
