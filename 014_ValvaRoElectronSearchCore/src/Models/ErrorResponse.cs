/*
 * Builds an error response from an exception: its message fills both UserMessage and Error, and
 * its full text goes into Exception.
 */
using System;
using Newtonsoft.Json;

namespace ValvaRo.ElectronSearch.Core.Models
{
  class ErrorResponse : Response
  {
    [JsonProperty(Required = Required.Always)]
    public string Code { get; }

    [JsonProperty(Required = Required.Always)]
    public string UserMessage { get; }

    [JsonProperty(Required = Required.Always)]
    public string Error { get; }

    [JsonProperty(Required = Required.Always)]
    public string Context { get; }

    public String Exception { get; }

    /// <summary>
    /// Code and Context are set to empty strings so these required properties are never null when
    /// serialized.
    /// </summary>
    public ErrorResponse (Exception ex) : base(1, "ErrorResponse")
    {
      this.Code        = string.Empty;
      this.UserMessage = ex.Message;
      this.Error       = ex.Message;
      this.Context     = string.Empty;
      this.Exception   = ex.ToString();
    }
  }
}
