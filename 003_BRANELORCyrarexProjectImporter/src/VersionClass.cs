using System;

/// <summary>
/// Versioning information for the project.  This file is checked into version control, with the correct version
/// The buildmaster will update the version using the information in the CI.DefaultVersions_SVN_BM.props file located
/// in the CI Solution Items folder.
/// </summary>
static class VersionClass
{
    /// <summary>
    /// The default company building/redistributing the product
    /// </summary>
    public const string Company = "Example Software Company";

    /// <summary>
    /// As it says on the Tin
    /// </summary>
    public const string AddressLine1 = "Example Business Park";

    /// <summary>
    /// This one too
    /// </summary>
    public const string AddressLine2 = "Example Road";

    /// <summary>
    /// It's not that interesting
    /// </summary>
    public const string AddressLine3 = "Example Town, Example Country";

    /// <summary>
    /// Copy and concat the obove
    /// </summary>
    public const string Address = AddressLine1 + ", " + AddressLine2 + ", " + AddressLine3;

    /// <summary>
    /// The company's URL
    /// </summary>
    public const string URL = "www.vendor.example";

    /// <summary>
    /// The company's general support email
    /// </summary>
    public const string Email = "support@vendor.example";

    /// <summary>
    /// The company's general support email
    /// </summary>
    public const string SupportEmail = "support@vendor.example";

    /// <summary>
    /// The company's phone numbers
    /// </summary>
    public const string Phone = "+00 00 000000";

    /// <summary>
    /// The company's phone numbers
    /// </summary>
    public const string Fax = "+00 00 000001";

    /// <summary>
    /// The default product running this code base
    /// </summary>
    public const string Product = "Cyrarex";

    /// <summary>
    /// The copyright message to be displayed
    /// </summary>
    public const string Copyright = "Copyright © 2016, Example Software Company";

    /// <summary>
    /// Standard trademark notice.  Usable using @legalTradeMark
    /// </summary>
    public const string Trademark = "Cyrarex ™"; 

	//////////////////////////////////////////////////////////////////////////
    // Versioning information.  Automatically managed by the build master
    // as it creates the builds.

    /// <summary>
    /// The Major version number.  This is the primary value for external releases
    /// </summary>
    public const string Major = "8";

    /// <summary>
    /// The Minor version number.  This is the primary value for internal releases that build on the Major version
    /// This may form the basis for full applications, even full applications that could be considered minor.
    /// This is also used to represent functional versions that may form the bases for other Major/Minor versions
    /// </summary>
    public const string Minor = "4";

    /// <summary>
    /// Build Number.  This is the primary value for bug fix builds that may have gone outside of normal QA e.g. for development
    /// after a normal build and will be merged back into the main development branch.  These releases are generally developer builds
    /// only, but bugs may be sent out as 7.1.Rev returns to offending developer.
    /// </summary>
    public const string Build = "3";

    /// <summary>
    /// Revision.  If set to 0, then not used.  Can be used as an extra development level.  Development builds will however have the version
    /// number of the entire development branch this builds build to e.g. 7.1.3.0, 7.1.3.1, etc
    /// </summary>
    public const string Revision = "4000";

    /// <summary>
    /// The configuration that built this version.
    /// </summary>
    public const string Configuration = "Release";

    /// <summary>
    /// The version in a single string
    /// </summary>
    [Obsolete("Use FullVersion instead")]
    public const string Version = Major + "." + Minor + "." + Build + "." + Revision;

    /// <summary>
    /// The FullVersion is a dot concatenated version of major, minor, build and revision.  This
    /// is equivolent to the intenal Visual Studio version.
    /// </summary>
    public const string FullVersion = Major + "." + Minor + "." + Build + "." + Revision;

    public const string ShortVersion = Major + "." + Minor + "." + Build;

    /// <summary>
    /// Helper to determin if the code is a release build or not.  Allows you separate
    /// the functionality of a dev build with a release one.
    /// </summary>
    public static bool IsReleaseBuild
    {
        get
        {
#if RELEASE
            return true;
#else
            return false;
#endif
        }
    }

    /// <summary>
    /// Use to determonis if the built code is a development build or not
    /// </summary>
    public static bool IsDevelopmentBuild
    {
        get
        {
#if DEVELOPMENT
            return true;
#else
            return false;
#endif
        }
    }

    /// <summary>
    /// Use to determine if the built code is an untested build or not
    /// </summary>
    public static bool IsUntestedBuild
    {
        get
        {
#if WARNING
            return true;
#else
            return false;
#endif
        }
    }

    /// <summary>
    /// Use to determin if the build is a demo (trial) version
    /// </summary>
    public static bool IsDemoVersion
    {
        get
        {
#if DEMO
            return true;
#else
            return false;
#endif
        }
    }

	//////////////////////////////////////////////////////////////////////////
    // The following are provided as help for tooling.

    /// <summary>
    /// The version info of the build in a mill[enum] format.
    /// </summary>
    public static int AsInt
    {
        get
        {
            int i = 0;
            Int32.TryParse("843", out i);
            return i;
        }
    }
}
