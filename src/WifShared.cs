using System;
using System.Reflection;
using static Zalvevex.WIF.SysUtils;
using System.Threading;
using System.Runtime.InteropServices;

namespace Zalvevex.WIF
{
  public static class WifShared
  {
    public static readonly SysUtils.WIFStopWatch GlobalTime = new WIFStopWatch();

    public const string VR2DllNamex86 = "VR2_Win32_Release" + ".DLL";
    [DllImport(VR2DllNamex86, CallingConvention = CallingConvention.StdCall)]
    public static extern short VR_free_cache_pool_x86( int cache_ID );
    [DllImport(VR2DllNamex86, CallingConvention = CallingConvention.StdCall)]
    public static extern void VR_free_all_caches_x86();
    [DllImport(VR2DllNamex86, CallingConvention = CallingConvention.StdCall)]
    public static extern int VR_cache_pools_count_x86();
    [DllImport(VR2DllNamex86, CallingConvention = CallingConvention.StdCall)]
    public static extern int VR_bytes_in_all_cache_pools_x86();

    public const string VR2DllNamex64 = "VR2_x64_Release.DLL";
    /// <summary>
    /// Same entry points as the x86 set; the caller picks the set that matches the process bitness.
    /// </summary>
    [DllImport(VR2DllNamex64, CallingConvention = CallingConvention.StdCall)]
    public static extern short VR_free_cache_pool_x64( int cache_ID );
    [DllImport(VR2DllNamex64, CallingConvention = CallingConvention.StdCall)]
    public static extern void VR_free_all_caches_x64();
    [DllImport(VR2DllNamex64, CallingConvention = CallingConvention.StdCall)]
    public static extern int VR_cache_pools_count_x64();
    [DllImport(VR2DllNamex64, CallingConvention = CallingConvention.StdCall)]
    public static extern int VR_bytes_in_all_cache_pools_x64();

    static long _counter = 0;

    public enum BatchRunType
    {
      None = 0,
      NightlyBatchRun = 1,
      NormalBatchRun = 2
    }

    static public long GlobalAutoIncrementCounter()
    {
      // Thread-safe; the first call returns 1 and the value wraps past long.MaxValue without
      // error.
      return Interlocked.Increment(ref _counter);
    }

    public static string AllFieldsString( object o )
    {
      string sResult = "";
      var fields = Serialization.SerializableClassFields( o.GetType() );
      foreach ( FieldInfo fi in fields )
        sResult += fi.Name + ": " + Convert.ToString( fi.GetValue( o ) ) + "\r\n";
      return sResult;
    }

    public static string DicomUidPrefixOfCompany = "1.2.826.0.1.3680043.214.";
    public static string DicomImplementationUidOfCompany = "1.2.826.0.1.3680043.214.1";

    public delegate void ComputeStageDelegate();

    /// <summary>
    /// If condition fails, do no computation, do not bother to call this->this. This updates AssociatedData of ss.
    /// </summary>
    public static bool ComputeStageBgn( ComputeStageDelegate stagePrev, WifObject ss )
    {
      // Compute stagePrev of ss, if not already done.
      if ( stagePrev != null )
      {
        string sStagePrevName = stagePrev.Method.Name;
        bool bCnt = ss.AssociatedData.ContainsKey( sStagePrevName );
        // The stored value is cast to bool, so any other value kept under a stage's method name
        // throws here.
        bool bVal = bCnt ? (bool) ss.AssociatedDataGet( sStagePrevName ) : false;
        // A missing key or a stored false both count as not done, so the previous stage runs again
        // in either case.
        if ( !bCnt || !bVal )
        {
          stagePrev();
        }
      }

      // Compute this-->this of ss, if not already done.
      string sName = new System.Diagnostics.StackTrace( 0 ).GetFrame( 1 ).GetMethod().Name;
      // The stage's own flag is looked up under the name of whichever method called this one, so
      // the check only lines up with ComputeStageEnd when both are called directly from the same
      // stage method; an inlined or wrapped caller changes the frame and the key.
      bool bCnt1 = ss.AssociatedData.ContainsKey( sName );
      bool bVal1 = bCnt1 ? (bool) ss.AssociatedDataGet( sName ) : false;
      return ( !bCnt1 || !bVal1 ); // do this iff the value has not been created or save computed value was false. 
    }

    /// <summary>
    /// Marks this->this of ss as computed. This updates AssociatedData of ss.
    /// </summary>
    public static void ComputeStageEnd( WifObject ss )
    {
      string sName = new System.Diagnostics.StackTrace( 0 ).GetFrame( 1 ).GetMethod().Name;
      // The flag is set only when the stage reaches this call; a stage that throws earlier stays
      // unmarked and will run again.
      ss.AssociatedDataSet( sName, true ); // signal end
      GC.Collect();
    }

    /// <summary>
    /// Toggle flag to false, then invoke this stage's method. This eliminates the insanity of juggling the flag and the method name.
    /// </summary>
    public static void ComputeStageInvoke( WifShared.ComputeStageDelegate stage, WifObject ss )
    {
      string sMethodName = stage.Method.Name;
      // Clearing the flag first makes ComputeStageBgn inside the stage report true, forcing a
      // recompute even if it ran before.
      ss.AssociatedDataSet( sMethodName, false );
      stage();
    }

    public static string BatchRunConnectionStr
    {
      get
      {
        return "Data Source=.\\SQLEXPRESS;AttachDbFilename=|DataDirectory|AngiBatch.mdf;Integrated Security=True;User Instance=True";
      }
    }

  }

}
