/*
 * Provides the default JobInterface implementation that other jobs build on. It keeps the owning
 * form, a caption, an enabled and a disabled icon, and an active flag. Derived jobs can reassign
 * the protected fields in their constructors and override StartJob, QuitJob and LastLocation.
 * Every property is read-only except Active. The base StartJob only shows a message box and
 * returns 1, and QuitJob does nothing.
 */
namespace LorvoRa
{
  #region Using Directives

  using System.Drawing;
  using System.Reflection;
  using System.Windows.Forms;

  #endregion
  //==============================================================================
  //==============================================================================
  public class BaseJob : JobInterface
  //==============================================================================
  //==============================================================================
  {
    /// <summary>
    /// Caption exposed through HomepageString; derived constructors can overwrite the default set
    /// below.
    /// </summary>
    protected string _homepageString;
    protected Icon _homepageIcon;
    protected Icon _homepageIconDisabled;
    /// <summary>
    /// Changed only through Active; IsActive returns the same flag.
    /// </summary>
    private bool _active;
    protected Form _parent;

    //==============================================================================
    public BaseJob(ref Form parent)
    //==============================================================================
    {
      // The form is stored as given, and LastLocation and ParentForm read it, so LastLocation
      // needs a non-null parent.
      _parent = parent;
      _homepageString = "BaseJob";

      // Both icons come from the same embedded resource in this assembly. Each is read through its
      // own stream, so each Icon is a separate instance. The name must match the resource's
      // namespace-qualified path, or no stream is found.
      Assembly assembly = Assembly.GetExecutingAssembly();
      _homepageIcon = new Icon(assembly.GetManifestResourceStream("LorvoRa.graphics.ssmce.ico"));
      _homepageIconDisabled = new Icon(assembly.GetManifestResourceStream("LorvoRa.graphics.ssmce.ico"));
      _active = false;
    }
    //==============================================================================
    //==============================================================================
    #region Public Properties
    //==============================================================================
    public string HomepageString
    //==============================================================================
    {
      get
      {
        return _homepageString;
      }
    }
    //==============================================================================
    public Icon HomepageIcon
    //==============================================================================
    {
      get
      {
        return _homepageIcon;
      }
    }
    //==============================================================================
    public Icon HomepageIconDisabled
    //==============================================================================
    {
      get
      {
        return _homepageIconDisabled;
      }
    }
    //==============================================================================
    public bool Active
    //==============================================================================
    {
      get
      {
        return _active;
      }

      // A plain flag: setting it starts or stops nothing by itself.
      set
      {
        _active = value;
      }
    }
    //==============================================================================
    public bool IsActive
    //==============================================================================
    {
      get
      {
        return Active;
      }
    }
    //==============================================================================
    // where the job's form was last; a job with a form overrides this, 
    // without one it is where the parent form is
    public virtual Point LastLocation
    //==============================================================================
    {
      get
      {
        return _parent.Location;
      }
    }
    //==============================================================================
    public System.Windows.Forms.Form ParentForm
    //==============================================================================
    {
      get
      {
        return _parent;
      }
    }
    #endregion

    //==============================================================================
    public virtual int StartJob(Point pos)
    //==============================================================================
    {
      // The base version ignores pos, only shows a message box and returns 1.
      MessageBox.Show("Hi I am a base job");
      return 1;
    }
    //==============================================================================
    public virtual void QuitJob()
    //==============================================================================
    {
    }
  }
}
