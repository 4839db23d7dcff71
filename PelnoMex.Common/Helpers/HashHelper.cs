using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.Text;

namespace PelnoMex.Common.Helpers
{
  /// <summary>
  /// Provides a helper method to produce a MD5 hash-value based on any given set of objects
  /// </summary>
  public class HashHelper
  {
    /// <summary>
    /// Binary Serialize the provided value. Returns a binary serialized representation of the provided object
    /// </summary>
    /// <param name="value">The value to serialize. A null value is serialized as the string "null"</param>
    public byte[] Byte(object value)
    {
      using (var stream = new MemoryStream())
      {
        var formatter = new BinaryFormatter();
        // A null is replaced by the string "null", so a null and the literal "null" give the same
        // bytes and the same hash. Every value must be binary-serializable, or Serialize throws.
        formatter.Serialize(stream, value == null ? "null" : value);

        return stream.ToArray();
      }
    }

    /// <summary>
    /// Computes the MD5 hash of the given bytes
    /// </summary>
    public byte[] Hash(byte[] value)
    {
      // A fresh MD5 instance per call avoids sharing one across threads; it is not disposed here.
      var md5 = MD5.Create();
      return md5.ComputeHash(value);
    }

    /// <summary>
    /// Turns the given arrays of bytes into one (appending each to the previous)
    /// </summary>
    public byte[] Combine(params byte[][] values)
    {
      // Sizes the buffer once from all lengths; a null element throws here before any copy.
      var result = new byte[values.Sum(a => a.Length)];
      var index = 0;
      foreach (var value in values)
      {
        Buffer.BlockCopy(value, 0, result, index, value.Length);
        index += value.Length;
      }

      return result;
    }

    /// <summary>
    /// Provides the string-representation of the given MD5 hash value
    /// </summary>
    public string String(byte[] hash)
    {
      var builder = new StringBuilder();
      foreach (byte b in hash)
      {
        // Two lowercase hex digits per byte, so a 16-byte MD5 gives 32 characters.
        builder.Append(b.ToString("x2"));
      }

      return builder.ToString();
    }

    /// <summary>
    /// Generates an MD5 hash value based on one or more objects
    /// </summary>
    public byte[] Hash(params object[] values)
    {
      var bytes = new byte[values.Length][];
      for (var i = 0; i < values.Length; i++)
      {
        // Each value is serialized separately and then joined, so argument order changes the key.
        bytes[i] = Byte(values[i]);
      }

      var combined = Combine(bytes);
      return Hash(combined);
    }

    /// <summary>
    /// Creates a string representation of an MD5 hash of the given value
    /// </summary>
    public string HashString(string value, Encoding encoding = null)
    {
      // ASCII maps any non-ASCII character to '?', so distinct such strings can share a hash; pass
      // an encoding to keep them apart.
      if (encoding == null) encoding = Encoding.ASCII;

      var bytes = encoding.GetBytes(value);
      var hash = Hash(bytes);
      return String(hash);
    }


    /// <summary>
    /// Creates a string representation of an MD5 hash of one or more object values.
    /// Useful for creating a proper caching key from any given set of objects
    /// </summary>
    public string HashString(params object[] values)
    {
      var hash = Hash(values);
      return String(hash);
    }
  }
}
