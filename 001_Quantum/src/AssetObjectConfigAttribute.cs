/*
 * Attribute for asset types whose named-argument setters turn off generation options. Each of the
 * four flags defaults to true and stays so unless set; the custom menu name starts as null and the
 * menu order as -1.
 */
using System;

namespace Quantum
{
  public class AssetObjectConfigAttribute : Attribute
  {
    public Boolean GenerateLinkingScripts    { set { _generateLinkingScripts    = value; } }
    public Boolean GenerateAssetCreateMenu   { set { _generateAssetCreateMenu   = value; } }
    public Boolean GenerateAssetResetMethod  { set { _generateAssetResetMethod  = value; } }
    public Boolean GenerateAsMainScript      { set { _generateAsMainScript      = value; } }

    private Boolean _generateLinkingScripts   = true;
    private Boolean _generateAssetCreateMenu  = true;
    private Boolean _generateAssetResetMethod = true;
    private Boolean _generateAsMainScript     = true;
    private String  _customCreateAssetMenuName = null;
    private Int32   _customCreateAssetMenuOrder = -1;
  }
}
