using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace GalvoMex
{
	/// <summary>
	/// This class defines custom extensions that can be applied more
	/// generally than the System namespace.  It defines features such
	/// as a GetFirstCustomAttribute that should be an extension to
	/// the MemberInfo class per the .NET standard
	/// </summary>
	public static class CommonExtensionMethods
	{
		/// <summary>
		/// This method determines if the current type has an attribute of
		/// type TAttribute and if so returns that attribute.  If not it
		/// returns null
		/// </summary>
		/// <typeparam name="TAttribute">The type of attribute to search
		/// for</typeparam>
		/// <param name="member">The member to look for the attribute on</param>
		/// <param name="inherit">If the attribute should include an
		/// inherited attribute...if true then if it has an attribute of
		/// type TAttribute then it is returned even if it is a class that
		/// is derived from TAttribute...if false then only an attribute 
		/// implicitly of type TAttribute will be returned</param>
		/// <returns>
		/// Returns the attribute if found otherwise it returns 
		/// "default(TAttribute)" or null
		/// </returns>
		public static TAttribute GetFirstCustomAttribute<TAttribute>(
		  this MemberInfo member, bool inherit = false)
		  where TAttribute : Attribute
		{
			// Null when the member has no such attribute. With inherit false, only attributes
			// declared directly on the member are searched.
			return member.GetCustomAttributes<TAttribute>(inherit)
			.FirstOrDefault();
		}

		/// <summary>
		/// Given a member it will return all of the custom attributes of the
		/// specified type.  Compare this to GetCustomAttribute which returns
		/// just the first instance of the given attribute type.
		/// </summary>
		/// <typeparam name="TAttribute">The type of attributes to
		/// search for</typeparam>
		/// <param name="member">The member to get the attributes from</param>
		/// <param name="inherit">Indicates if attributes from derived classes
		/// should be included.  If true than it can send back a derived
		/// type of TAttribute...if false it will only send back types that
		/// are TAttribute</param>
		/// <returns>
		/// An IEnumerable of TAttribute that represents all of the custom
		/// attributes that were placed on the member as filtered by the
		/// type TAttribute.
		/// </returns>
		public static IEnumerable<TAttribute> GetCustomAttributes<TAttribute>(
		  this MemberInfo member, bool inherit = false)
		  where TAttribute : Attribute
		{
			// GetCustomAttributes already returns only instances assignable to TAttribute, so the
			// cast cannot fail.
			return
			  member.GetCustomAttributes(typeof(TAttribute), inherit)
			  .Cast<TAttribute>();
		}

        /// <summary>
        /// Performs going through an enumeration the same as foreach, but
        /// instead of doing it as part of a foreach line it passes each
        /// item in the enumeration to a delegate so that it allows 
        /// applying a method operation to each item in an enumeration or
        /// list structure.
        /// 
        /// For information on using a delegate on array of values (like
        /// in a call to ForEach) then see: 
        /// http://msdn.microsoft.com/en-us/library/0b87ykx8.aspx
        /// </summary>
        /// <typeparam name="T">The type of object that is enumerated 
        /// through</typeparam>
        /// <param name="enumerable">The enumerable type that we are going
        /// through with this ForEach operation</param>
        /// <param name="action">An action delegate that will be called on
        /// each T type that we pass through the enumerable</param>
		public static void ForEach<T>(this IEnumerable<T> enumerable,
                          Action<T> action)
		{
			// A null sequence is treated as empty rather than throwing. A null action still throws
			// once there is an item.
			if (enumerable == null) return; //can't do anything

			foreach (T item in enumerable)
			{
				action(item);
			}
		}

        /// <summary>
        /// Same as ForEach, but the same extra argument is passed with every item, which avoids a
        /// closure.
        /// </summary>
        public static void ForEach<T1, T2>(this IEnumerable<T1> enumerable,
                                           Action<T1, T2> action, 
                                           T2 argument)
        {
            if (enumerable == null) return; //can't do anything

            foreach (T1 item in enumerable)
            {
                action(item, argument);
            }
        }
	}
}
