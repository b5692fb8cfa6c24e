/*
 * The match is case-insensitive and requires the whole string to be email-shaped: a quoted or
 * dotted local part, then "@", then a bracketed IPv4 literal or a dotted domain.
 */
using UnityEngine;
using System.Text.RegularExpressions;

namespace Calromex
{
	public class Validator
	{
		public Validator ()
		{
		}

		public static bool IsValidUKPhoneNumber(string phoneNumber)
		{
			return Regex.IsMatch(phoneNumber, @"^(?(\"")(\"".+?(?<!\\)\""@)|(([0-9a-z]((\.(?!\.))|[-!#\$%&'\*\+/=\?\^`\{\}\|~\w])*)(?<=[0-9a-z])@))(?(\[)(\[(\d{1,3}\.){3}\d{1,3}\])|(([0-9a-z][-\w]*[0-9a-z]*\.)+[a-z0-9][\-a-z0-9]{0,22}[a-z0-9]))$", RegexOptions.IgnoreCase);
		}
	}
}
