// Stand-in for the runtime helpers that the code's metadata and string hiding left behind: it
// resolves a type token of this assembly and hands out a standard block cipher. Hidden strings are
// not decoded: each id only names itself, so the resource that such a name would find is not found.
using System;
using System.Security.Cryptography;

namespace App.Metadata
{
    internal static class MetadataResolver
    {
        internal static RuntimeTypeHandle GetTypeHandle(int token)
        {
            return typeof(MetadataResolver).Module.ResolveType(token).TypeHandle;
        }
    }

    internal class RuntimeServices
    {
        internal static readonly RuntimeServices Instance = new RuntimeServices();

        internal SymmetricAlgorithm CreateSymmetricAlgorithm()
        {
            return Rijndael.Create();
        }

        internal string GetString(int id)
        {
            return "s" + id;
        }
    }
}
