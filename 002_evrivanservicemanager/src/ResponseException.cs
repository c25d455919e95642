using System;

public class ResponseException : Exception
{
}
