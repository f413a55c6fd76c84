using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Resources;

namespace DRAVEVIO.Robotics.RobotStudioArc.Online;

/// <summary>
///   A strongly-typed resource class, for looking up localized strings, etc.
/// </summary>
[GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
[DebuggerNonUserCode]
public class OnlineImages
{
	private static ResourceManager resourceMan;

	private static CultureInfo resourceCulture;

	internal OnlineImages()
	{
	}

	/// <summary>
	///   Returns the cached ResourceManager instance used by this class.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Advanced)]
	public static ResourceManager ResourceManager
	{
		get
		{
			if (object.Equals(null, resourceMan))
			{
				var temp = new ResourceManager("DRAVEVIO.Robotics.RobotStudioArc.Online.OnlineImages", typeof(OnlineImages).Assembly);
				resourceMan = temp;
			}
			return resourceMan;
		}
	}

	/// <summary>
	///   Overrides the current thread's CurrentUICulture property for all
	///   resource lookups using this strongly typed resource class.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Advanced)]
	public static CultureInfo Culture
	{
		get
		{
			return resourceCulture;
		}
		set
		{
			resourceCulture = value;
		}
	}

	/// <summary>
	///   Looks up a localized resource of type System.Drawing.Bitmap.
	/// </summary>
	public static Bitmap IoDigOffState
	{
		get
		{
			var obj = ResourceManager.GetObject("IoDigOffState", resourceCulture);
			return (Bitmap)obj;
		}
	}

	/// <summary>
	///   Looks up a localized resource of type System.Drawing.Bitmap.
	/// </summary>
	public static Bitmap IoDigOnState
	{
		get
		{
			var obj = ResourceManager.GetObject("IoDigOnState", resourceCulture);
			return (Bitmap)obj;
		}
	}

	/// <summary>
	///   Looks up a localized resource of type System.Drawing.Bitmap.
	/// </summary>
	public static Bitmap SignalHigh
	{
		get
		{
			var obj = ResourceManager.GetObject("SignalHigh", resourceCulture);
			return (Bitmap)obj;
		}
	}

	/// <summary>
	///   Looks up a localized resource of type System.Drawing.Bitmap.
	/// </summary>
	public static Bitmap SignalLow
	{
		get
		{
			var obj = ResourceManager.GetObject("SignalLow", resourceCulture);
			return (Bitmap)obj;
		}
	}
}
