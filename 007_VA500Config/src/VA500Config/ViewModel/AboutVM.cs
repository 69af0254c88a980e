using System;
using System.Reflection;
using MvvmFoundation.Wpf;
using System.Diagnostics;

using VA500Config.Settings;

namespace VA500Config.ViewModel
{
  public class AboutVM : ObservableObject
  {
    #region Variables

    string _appDeveloper;
    string _AppName;
    string _AppCompany;
    string _AppCopyright;
    string _CompanyWebsite;

    MvvmFoundation.Wpf.RelayCommand _CmdWebsite;

    #endregion

    #region Constructor

    /// <summary>
    /// The values are copied here only once, so later changes in Branding do not appear, and no
    /// property raises change notifications.
    /// </summary>
    public AboutVM()
    {
      // Set the application general properties
      Branding branding = Branding.Instance;
      _appDeveloper     = branding.Developer;
      _CompanyWebsite   = branding.CompanyWebsite;      
      _AppName          = branding.AppHeader;
      _AppCompany       = branding.Company;
      _AppCopyright     = branding.Copyright;
    }

    #endregion

    #region Properties

    public string AppDeveloper
    {
      get { return _appDeveloper; }
    }

    public string AppName
    {
      get
      {
        return _AppName;
      }
    }

    public string AppVersion
    {
      get
      {
        return "Version " + Assembly.GetExecutingAssembly().GetName().Version.ToString();
      }
    }

    public string AppCompany
    {
      get
      {
        return _AppCompany;
      }
    }

    public string AppCopyright
    {
      get
      {
        return _AppCopyright;
      }
    }

    public string CompanyWebsite
    {
      get { return _CompanyWebsite; }
      // ShowWebsite reads this same field, so setting it changes what CmdWebsite opens.
      set { _CompanyWebsite = value; }
    }

    public RelayCommand CmdWebsite
    {
      // The command is created on first access and the same instance is returned afterwards.
      get { return _CmdWebsite ?? (_CmdWebsite = new RelayCommand(() => ShowWebsite())); }
    }

    #endregion

    #region Methods
    private void ShowWebsite()
    {
      // Any exception from Process.Start is caught and discarded, so a failed launch does not stop
      // the About box.
      try
      {
        Process.Start(_CompanyWebsite);
      }
      catch { }
    }

    #endregion
  }
}
