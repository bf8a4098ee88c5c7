/*
 * Holds one request's header values as strings, every field starting non-null; extrHeader fills
 * fields by reflection from "e" plus the header name without hyphens, and readUri and webResponse
 * reuse some fields for response values.
 */
using solvaZa.objectTTS;
namespace solvaZa.manHTTP{
 public class HeaderReq{
  public string eMethod = "";
  public string eURI = "";
  public string eParameter = "";
  public string ebodyPOST = "";

  public string eVersion = "";
  //Request
  public string eAccept = "";
  public string eAcceptCharset = "";
  public string eAcceptEncoding = "";
  public string eAcceptLanguage = "";
  //Response
  public string eAcceptRanges = "";
  //Reposnse
  public string eAllow = "";
  public string eAuthenticationInfo = "";
  public string eAuthorization = "";
  public string eCacheControl = "";
  public string eConnection = "";
  public string eContentencoding = "";
  public string eContentLanguage = "";
  public string eContentLength = "";
  public string eContentType = "";
  public string eCookie = "";
  public string eDate = "";
  public string eETag = "";
  public string eHost = "";
  public string eLastModified = "";
  public string eLocation = "";
  public string eServer = "Ttsman ";
  public string eReferer = "";
  public string eUserAgent = "";
  //Response
  public string eKeepAlive = "timeout=5 ,max=120";
  public string eDNT = "";

 }
}
