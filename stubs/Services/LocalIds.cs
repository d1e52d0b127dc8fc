// Stand-in for device identity, shared by the service stand-ins: ids made on this machine, either
// random or hashed from this machine, its user and the game's data folder (one "device" per folder).
using System;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

internal static class LocalIds
{
    public static string Random(int bytes)
    {
        return Convert.ToHexString(RandomNumberGenerator.GetBytes(bytes)).ToLowerInvariant();
    }

    public static string RandomDigits(int count)
    {
        return ToDigits(RandomNumberGenerator.GetBytes(count), count);
    }

    public static string Stable(string purpose)
    {
        return Convert.ToHexString(Hash(purpose)).ToLowerInvariant();
    }

    public static string StableDigits(string purpose, int count)
    {
        return ToDigits(Hash(purpose), count);
    }

    private static byte[] Hash(string purpose)
    {
        string seed = Environment.MachineName + "|" + Environment.UserName + "|" + Application.persistentDataPath + "|" + purpose;
        return SHA256.HashData(Encoding.UTF8.GetBytes(seed));
    }

    private static string ToDigits(byte[] bytes, int count)
    {
        var sb = new StringBuilder(count);
        for (int i = 0; i < count; i++)
        {
            int d = bytes[i % bytes.Length] % 10;
            sb.Append(i == 0 && d == 0 ? 1 : d);
        }
        return sb.ToString();
    }
}
