using System;
using System.Reflection;

namespace ZALRAZO.Utils.Extensions
{
    public static class ReflectionExtensions
    {
        /// <summary>
        /// True when the member carries an attribute of <paramref name="attributeType"/> (or of a
        /// type derived from it), inherited ones included.
        /// </summary>
        public static bool HasAttribute(this MemberInfo member, Type attributeType)
        {
            return member.IsDefined(attributeType, true);
        }
    }
}
