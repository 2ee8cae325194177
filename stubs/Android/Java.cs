// Stands in for Mono.Android's Java bridge: Java.Lang.Object/String/ICharSequence and Android.Runtime's attributes.
using System;

namespace Java.Lang
{
    /// <summary>Base of every platform object; here a plain .NET object.</summary>
    public class Object
    {
        public Object()
        {
        }

        /// <summary>
        /// Both arguments are ignored and no Java peer is wrapped, unlike Mono.Android, whose
        /// handle constructor binds the object to an existing JNI reference under the given
        /// ownership.
        /// </summary>
        public Object(IntPtr handle, Android.Runtime.JniHandleOwnership transfer)
        {
        }
    }

    public interface ICharSequence
    {
    }

    public sealed class String : Object, ICharSequence
    {
        private readonly string value;

        public String(string value)
        {
            this.value = value ?? string.Empty;
        }

        public override string ToString()
        {
            return value;
        }
    }
}

namespace Android.Runtime
{
    public enum JniHandleOwnership
    {
        DoNotTransfer = 0,
        TransferLocalRef = 1,
        TransferGlobalRef = 2
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Constructor)]
    public sealed class RegisterAttribute : Attribute
    {
        public RegisterAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }
}

namespace Android
{
    /// <summary>The platform's own resource ids (android.R).</summary>
    public sealed class Resource
    {
        public sealed class Id
        {
            public const int List = 0x0102000a;
        }

        public sealed class String
        {
            public const int Ok = 0x0104000a;
        }
    }
}

// Namespaces the app imports without using anything from them.
namespace Android.Media
{
    internal static class NamespaceAnchor
    {
    }
}

namespace Android.Gms.Common
{
    internal static class NamespaceAnchor
    {
    }
}

namespace Android.Support.V4.Content
{
    internal static class NamespaceAnchor
    {
    }
}
