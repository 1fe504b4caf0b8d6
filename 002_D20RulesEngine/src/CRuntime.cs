/*
 * Implements the C library calls the engine makes, over unmanaged memory and NUL-terminated UTF-16
 * strings. The allocation helpers all go through Marshal's HGlobal calls, so any block from
 * malloc, realloc or @new can be passed to free or delete. The string helpers build on one
 * another: _wcsicmp calls _wcsnicmp, and stristr calls wcslen and _wcsnicmp.
 */
using System;
using System.Runtime.InteropServices;

// The C library functions the engine calls, in C# over unmanaged memory (Marshal.AllocHGlobal).
// Strings are UTF-16 (C# char), the engine's wchar_t; the platform C library is not used, as its
// wchar_t is 4 bytes here.
internal unsafe partial class Module1
{
	internal static void* malloc(long size)
	{
		return (void*)Marshal.AllocHGlobal((IntPtr)size);
	}

	internal static void* realloc(void* p, long size)
	{
		// A null block turns into a fresh allocation, which matches C realloc.
		return p == null ? malloc(size) : (void*)Marshal.ReAllocHGlobal((IntPtr)p, (IntPtr)size);
	}

	internal static void free(void* p)
	{
		if (p != null)
		{
			Marshal.FreeHGlobal((IntPtr)p);
		}
	}

	internal static void* memmove(void* dest, void* src, long count)
	{
		// Passes count as the destination size too, so MemoryCopy's bound check always passes, and
		// the caller must make sure dest really holds count bytes.
		Buffer.MemoryCopy(src, dest, count, count);
		return dest;
	}

	internal static void* memset(void* dest, int c, long count)
	{
		// Only the low byte of c is stored. For example, c = 0x1FF fills the block with 0xFF.
		for (long i = 0; i < count; i++)
		{
			((byte*)dest)[i] = (byte)c;
		}
		return dest;
	}

	internal static void* @new(uint size)
	{
		return malloc(size);
	}

	internal static void delete(void* p)
	{
		free(p);
	}

	internal static void abort()
	{
		Environment.FailFast("abort");
	}

	internal static long _time64(long* t)
	{
		// Whole seconds since the Unix epoch, in UTC.
		long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
		if (t != null)
		{
			*t = now;
		}
		return now;
	}

	internal static uint wcslen(char* s)
	{
		char* end = s;
		while (*end != 0)
		{
			end++;
		}
		return (uint)(end - s);
	}

	internal static ushort towlower(ushort c)
	{
		// Uses invariant lowering, so the result does not depend on the current culture.
		return char.ToLowerInvariant((char)c);
	}

	internal static int iswspace(ushort c)
	{
		return char.IsWhiteSpace((char)c) ? 1 : 0;
	}

	internal static int iswalpha(ushort c)
	{
		return char.IsLetter((char)c) ? 1 : 0;
	}

	/// <summary>
	/// Returns the difference of the lowercased characters at the first mismatch. For example,
	/// "abc" against "ABD" gives 'c' - 'd' = -1. Equal strings that end before count return 0 at
	/// the shared terminator.
	/// </summary>
	internal static int _wcsnicmp(char* a, char* b, uint count)
	{
		for (uint i = 0; i < count; i++)
		{
			int d = towlower(a[i]) - towlower(b[i]);
			if (d != 0 || a[i] == 0)
			{
				return d;
			}
		}
		return 0;
	}

	internal static int _wcsicmp(char* a, char* b)
	{
		// With count set to uint.MaxValue, only a mismatch or the end of a stops the loop.
		return _wcsnicmp(a, b, uint.MaxValue);
	}

	/// <summary>
	/// Skips leading white space, reads an optional sign, then reads digits until the first
	/// non-digit. For example, "  -42ab" gives -42. Text with no digits gives 0.
	/// </summary>
	internal static int _wtoi(char* s)
	{
		while (iswspace(*s) != 0)
		{
			s++;
		}
		int sign = *s == '-' ? -1 : 1;
		if (*s == '-' || *s == '+')
		{
			s++;
		}
		int n = 0;
		for (; *s >= '0' && *s <= '9'; s++)
		{
			n = n * 10 + (*s - '0');
		}
		return sign * n;
	}

	/// <summary>wcschr.</summary>
	internal static char* wcschr(char* s, char c)
	{
		// Checks for a match before checking for the end, so searching for c = 0 returns a pointer
		// to the terminator.
		for (; ; s++)
		{
			if (*s == c)
			{
				return s;
			}
			if (*s == 0)
			{
				return null;
			}
		}
	}

	/// <summary>wcsrchr.</summary>
	internal static char* wcsrchr(char* s, char c)
	{
		char* found = null;
		// Keeps the last match seen before the terminator. If c is 0, that last match is the
		// terminator itself.
		for (; ; s++)
		{
			if (*s == c)
			{
				found = s;
			}
			if (*s == 0)
			{
				return found;
			}
		}
	}

	/// <summary>wcsstr.</summary>
	internal static char* SearchSubstring(char* s, char* sub)
	{
		// An empty sub matches at once and returns s unchanged.
		uint len = wcslen(sub);
		for (; ; s++)
		{
			uint i = 0;
			while (i < len && s[i] == sub[i])
			{
				i++;
			}
			if (i == len)
			{
				return s;
			}
			if (*s == 0)
			{
				return null;
			}
		}
	}

	/// <summary>wcsstr ignoring case.</summary>
	internal static char* stristr(char* s, char* sub)
	{
		uint len = wcslen(sub);
		for (; ; s++)
		{
			if (_wcsnicmp(s, sub, len) == 0)
			{
				return s;
			}
			if (*s == 0)
			{
				return null;
			}
		}
	}
}
