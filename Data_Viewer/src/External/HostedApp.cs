/*
 * Runs the Data Viewer application in a separate AppDomain on its own STA thread and drives it
 * through an AppProxy across the domain boundary. Run creates the domain and the proxy, passes in
 * the initial files and an optional subset filter, raises Loaded, and then blocks in App.Main
 * until the application ends; Exit then shuts the application down and unloads the domain.
 * Non-null Domain and Proxy values mark a running session.
 */
using CommonWPF;
using Data_Viewer.ViewModels.Core;
using SAS;
using System;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using System.Windows;

namespace Data_Viewer.External
{
  public sealed class HostedApp
  {
    public event Action Loaded;
    internal AppDomain Domain { get; private set; }
    public AppProxy Proxy { get; private set; }

    public HostedApp()
    {
    }

    public void Run() => Run(new string[0]);

    public void Run(params string[] Filenames)
    {
      // Domain and Proxy stay set until Exit clears them, so calling Run again during a session
      // throws.
      if (Domain != null || Proxy != null)
      {
        throw new InvalidOperationException("An application is already running. Exit application first.");
      }

      // WPF needs an STA thread. This thread lives for the whole session, because DoCallBack
      // blocks until App.Main returns, and it then calls Exit itself.
      Thread StartThread = new Thread(new ThreadStart(() =>
      {
        RibbonBar.Ribbon.LoadAssembly();
        AppDomainSetup Setup = new AppDomainSetup();
        Setup.ApplicationBase = AppDomain.CurrentDomain.SetupInformation.ApplicationBase;
        Domain = AppDomain.CreateDomain("Hosted Data Viewer", AppDomain.CurrentDomain.Evidence, Setup);
        Type AppProxyType = typeof(AppProxy);
        // The AppProxy is constructed inside the new domain, and the caller holds a remoting proxy
        // to it, so the property sets below cross the domain boundary.
        Proxy = (AppProxy)Domain.CreateInstanceAndUnwrap(AppProxyType.Assembly.FullName, AppProxyType.FullName);

        try
        {
          // With two or more arguments, a last argument that is not an existing file is treated as
          // a subset expression. For example, ("a", "b", "filter") gives the files a and b, plus
          // "filter" converted to SQL. An empty last argument is dropped without setting
          // DataSubset.
          if (Filenames.Length > 1)
          {
            if (File.Exists(Filenames[Filenames.Length - 1]) == false)
            {
              string Subset = Filenames[Filenames.Length - 1];
              Proxy.InitialFiles = Filenames.Take(Filenames.Length - 1).ToArray();
              if (string.IsNullOrEmpty(Subset) == false)
              {
                string SQL = CsData.ConvertSASToSQL(Subset);
                Proxy.DataSubset = SQL;
              }
            }
            else
              Proxy.InitialFiles = Filenames;
          }
          else
            Proxy.InitialFiles = Filenames;
        }
        catch
        {
          // Any failure, such as one during the SQL conversion, falls back to treating every
          // argument as a file.
          Proxy.InitialFiles = Filenames;
        }

        Loaded?.Invoke();

        Domain.DoCallBack(new CrossAppDomainDelegate(App.Main));
        Exit();
      }));
      StartThread.SetApartmentState(ApartmentState.STA);
      StartThread.Start();
    }

    public void Exit()
    {
      if (Domain == null || Proxy == null) return;

      Proxy.Shutdown();
      AppDomain.Unload(Domain);

      Domain = null;
      Proxy = null;
    }
  }

  public class AppProxy : MarshalByRefObject
  {
    public string[] InitialFiles { get; set; }
    public string DataSubset { get; set; }
    public event Action AppVisible;

    public AppProxy()
    {
      // The constructor runs in the hosted domain, so this hooks that domain's App.AppVisible.
      // AppLoaded unsubscribes itself so that it runs only once.
      App.AppVisible += AppLoaded;
    }

    private void AppLoaded()
    {
      App.AppVisible -= AppLoaded;

      // When no initial files are set, the proxy's AppVisible event is never raised.
      if (InitialFiles != null)
        DispatcherInvoke(() =>
        {
          CoreVM.Instance.ImportFiles(InitialFiles, DataSubset);
          AppVisible?.Invoke();
        });
    }

    public void Shutdown()
    {
      if (Application.Current == null) return;

      DispatcherInvoke(Application.Current.Shutdown);
    }

    public void ImportFiles(params string[] Files)
    {
      DispatcherInvoke(() =>
      {
        CoreVM.Instance.ImportFiles(Files);
      });
    }

    public void DispatcherInvoke(Action Action)
    {
      // Dispatcher.Invoke is synchronous, so cross-domain callers block until the action has
      // finished on the UI thread.
      Application.Current.Dispatcher.Invoke(Action);
    }

    public void Invoke(Action<AppProxy> Action)
    {
      // Unlike DispatcherInvoke, the Invoke overloads run the action directly on the calling
      // thread.
      Action(this);
    }

    public void Invoke(Action<CoreVM> Action)
    {
      Action(CoreVM.Instance);
    }
    public void Invoke(Action<CoreVM, AppProxy> Action)
    {
      Action(CoreVM.Instance, this);
    }

    public int ShowMessage(string Title, string Icon, string Message, int Default, params string[] Buttons) => CommonWPF.Views.Messages.MessageDialog.Show(Title, Icon, Message, Default, Buttons);

  }
}
