using System;
using JetBrains.Annotations;

namespace FlareNX.Objects.Base.Properties
{
    [AttributeUsage( AttributeTargets.Assembly, AllowMultiple = true )]
    public sealed class RazorInjectionAttribute : Attribute
    {
        public RazorInjectionAttribute( [NotNull] string type, [NotNull] string fieldName )
        {
            Type = type;
            FieldName = fieldName;
        }

        [NotNull]
        public string Type { get; }

        [NotNull]
        public string FieldName { get; }
    }

    [AttributeUsage( AttributeTargets.Assembly, AllowMultiple = true )]
    public sealed class RazorDirectiveAttribute : Attribute
    {
        public RazorDirectiveAttribute( [NotNull] string directive )
        {
            Directive = directive;
        }

        [NotNull]
        public string Directive { get; }
    }

    [AttributeUsage( AttributeTargets.Assembly, AllowMultiple = true )]
    public sealed class RazorPageBaseTypeAttribute : Attribute
    {
        public RazorPageBaseTypeAttribute( [NotNull] string baseType )
        {
            BaseType = baseType;
        }

        public RazorPageBaseTypeAttribute( [NotNull] string baseType, string pageName )
        {
            BaseType = baseType;
            PageName = pageName;
        }

        [NotNull]
        public string BaseType { get; }

        [CanBeNull]
        public string PageName { get; }
    }

    [AttributeUsage( AttributeTargets.Method )]
    public sealed class RazorHelperCommonAttribute : Attribute
    {
        public RazorHelperCommonAttribute()
        {
        }
    }

    [AttributeUsage( AttributeTargets.Property )]
    public sealed class RazorLayoutAttribute : Attribute
    {
        public RazorLayoutAttribute()
        {
        }
    }

    [AttributeUsage( AttributeTargets.Method )]
    public sealed class RazorWriteLiteralMethodAttribute : Attribute
    {
        public RazorWriteLiteralMethodAttribute()
        {
        }
    }

    [AttributeUsage( AttributeTargets.Method )]
    public sealed class RazorWriteMethodAttribute : Attribute
    {
        public RazorWriteMethodAttribute()
        {
        }
    }

    [AttributeUsage( AttributeTargets.Parameter )]
    public sealed class RazorWriteMethodParameterAttribute : Attribute
    {
        public RazorWriteMethodParameterAttribute()
        {
        }
    }
}
