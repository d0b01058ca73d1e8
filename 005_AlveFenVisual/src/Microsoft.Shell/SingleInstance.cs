/*
 * The unique name plus the user name, with backslashes replaced, names both the mutex and the
 * pipe. The first instance runs a background loop that accepts one client at a time, reads one
 * argument per line until the client closes, and hands the list to the application on its
 * dispatcher. Cleanup stops the loop and releases the mutex. It must run on the thread that called
 * InitializeAsFirstInstance, since a mutex belongs to the thread that acquired it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace Microsoft.Shell
{
  /// <summary>
  /// Keeps one instance of the application per user: the first instance holds a named mutex and listens on a named pipe;
  /// a later start hands its command line to the first instance over that pipe and ends.
  /// </summary>
  public static class SingleInstance<TApplication> where TApplication : Application, ISingleInstanceApp
  {
    private static Mutex mutex;
    private static string channelName;
    private static CancellationTokenSource listening;

    public static bool InitializeAsFirstInstance( string uniqueName )
    {
      channelName = ( uniqueName + Environment.UserName ).Replace( '\\', '_' );
      mutex = new Mutex( true, channelName, out bool firstInstance );
      if( firstInstance )
      {
        listening = new CancellationTokenSource();
        // The listener runs on the thread pool, so its pipe waits do not block the UI thread.
        Task.Run( () => Listen( listening.Token ) );
      }
      else
        SignalFirstInstance( Environment.GetCommandLineArgs() );
      return firstInstance;
    }

    public static void Cleanup()
    {
      listening?.Cancel();
      if( mutex != null )
      {
        mutex.ReleaseMutex();
        mutex.Dispose();
        mutex = null;
      }
    }

    private static async Task Listen( CancellationToken token )
    {
      while( !token.IsCancellationRequested )
      {
        var args = new List<string>();
        // Each client gets a new server that allows one instance, so a later start waits until the
        // current one is served.
        using( var server = new NamedPipeServerStream( channelName, PipeDirection.In, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous ) )
        {
          try
          {
            await server.WaitForConnectionAsync( token );
          }
          catch( OperationCanceledException )
          {
            // Cancellation from Cleanup ends the loop while it waits for a client.
            return;
          }
          using( var reader = new StreamReader( server ) )
          {
            string line;
            while( ( line = await reader.ReadLineAsync() ) != null )
              args.Add( line );
          }
        }
        var application = Application.Current as TApplication;
        // The arguments were read on a pool thread, so they are handed to the UI thread
        // asynchronously; they are dropped if there is no current application of type
        // TApplication.
        application?.Dispatcher.BeginInvoke( new Action( () => application.SignalExternalCommandLineArgs( args ) ) );
      }
    }

    private static void SignalFirstInstance( IList<string> args )
    {
      try
      {
        using( var client = new NamedPipeClientStream( ".", channelName, PipeDirection.Out ) )
        {
          // Waits up to 5000 ms for the first instance's pipe.
          client.Connect( 5000 );
          using( var writer = new StreamWriter( client ) )
            foreach( var arg in args )
              writer.WriteLine( arg );
        }
      }
      catch( Exception e ) when( e is TimeoutException || e is IOException )
      {
        // the first instance is ending: the command line is dropped
      }
    }
  }
}
