/*
 * Wraps an integer HTTP status or socket error code behind IStatusCode, so a network exception can
 * carry either kind. Each class stores the code given to its constructor or SetCode and returns it
 * from GetCode.
 */
using System;

namespace EUCRemoteDesktopLib.Internal.Exceptions;

internal class HttpErrorCode : IStatusCode
{
    private int? HttpCode { get; set; }

    public HttpErrorCode(int httpCode)
    {
        SetCode(httpCode);
    }

    public void SetCode(int statusCode)
    {
        HttpCode = statusCode;
    }

    public int GetCode()
    {
        return HttpCode ?? -1;
    }

    public override string ToString()
    {
        return $"HttpErrorCode Type, StatusCode : {HttpCode}";
    }

    public override bool Equals(object? obj)
    {
        // Compares numbers only, so an HttpErrorCode of 503 equals a SocketErrorCode of 503.
        // SocketErrorCode does not override Equals, so it keeps reference equality.
        return obj is IStatusCode type && Equals(HttpCode, type.GetCode());
    }
}

internal class SocketErrorCode : IStatusCode
{
    private int? SocketCode { get; set; }

    public SocketErrorCode(int socketCode)
    {
        SetCode(socketCode);
    }

    public void SetCode(int statusCode)
    {
        SocketCode = statusCode;
    }

    public int GetCode()
    {
        return SocketCode ?? -1;
    }

    public override string ToString()
    {
        return $"SocketErrorCode Type, StatusCode : {SocketCode}";
    }
}
