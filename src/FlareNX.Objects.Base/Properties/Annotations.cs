/*
 * Flag and option enums for code-annotation attributes that describe collection access, assertion
 * conditions and implicit use.
 */
using System;

namespace FlareNX.Objects.Base.Properties
{
    [Flags]
    public enum CollectionAccessType
    {
        None = 0,
        Read = 1,
        ModifyExistingContent = 2,
        /// <summary>
        /// UpdatedContent includes ModifyExistingContent: 2 | 4 = 6.
        /// </summary>
        UpdatedContent = ModifyExistingContent | 4
    }

    public enum AssertionConditionType
    {
        IS_TRUE = 0,
        IS_FALSE = 1,
        IS_NULL = 2,
        IS_NOT_NULL = 3
    }

    [Flags]
    public enum ImplicitUseKindFlags
    {
        /// <summary>
        /// 1 | 2 | 4 = 7. An enum constant may refer to members declared after it, so Default can
        /// come first.
        /// </summary>
        Default = Access | Assign | InstantiatedWithFixedConstructorSignature,
        Access = 1,
        Assign = 1 << 1,
        InstantiatedWithFixedConstructorSignature = 1 << 2,
        InstantiatedNoFixedConstructorSignature = 1 << 3,
    }

    [Flags]
    public enum ImplicitUseTargetFlags
    {
        Default = Itself,
        Itself = 1,
        Members = 1 << 1,
        /// <summary>
        /// 1 | 2 = 3, so WithMembers covers both Itself and Members.
        /// </summary>
        WithMembers = Itself | Members,
        WithInheritors = 1 << 2
    }
}
