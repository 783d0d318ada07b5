using System;
using System.Reflection;

namespace MetaUI
{
    // Leaves a member out of the settings the editor pages show.
    [Obfuscation(ApplyToMembers = true)]
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Method)]
    public class MetaSettingIgnoreAttribute : Attribute
    {
    }

    // Which members of a settings class the editor pages show: OptIn only marked ones, OptOut all but ignored ones.
    [Obfuscation(ApplyToMembers = true)]
    [AttributeUsage(AttributeTargets.Class)]
    public class MetaSettingOptionAttribute : Attribute
    {
        public MemberInclusion Inclusion;

        public MetaSettingOptionAttribute(MemberInclusion inclusion)
        {
            Inclusion = inclusion;
        }
    }
}
