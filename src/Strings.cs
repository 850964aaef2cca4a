/*
 * Declares internal status codes for reading escaped strings and the token kinds of a string list,
 * comments included. Success and Invalid are the zero default values.
 */
using System;
using UnityEngine;
using Evrerel.Astronomy;
using Evrerel.Interface;
using Evrerel.Sky;
using System.Security.Cryptography;

internal enum StringHelperStatusCode
{
  Success,
  UnexpectedEoF,
  UnexpectedNewLine,
  UnknownEscapedChar,
  TooShortEscapedChar,
  TooLongEscapedChar,
}

internal enum StringListToken
{
  Invalid,
  Eof,
  String,
  Semicolon,
  Identity,
  CommentLine,
  CommentMultiline,
}
