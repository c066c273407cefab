/*
 * Adds byte-level string helpers to Lua's string table, so Lua scripts can split, test, format,
 * pack and unpack strings without building temporary Lua strings. Register installs every
 * function, and each callback reads its arguments from the Lua stack and pushes its results back.
 * Several helpers reuse static buffers between calls: the 4000-byte concat buffer, the 64000-byte
 * pack buffer, the cached argument arrays for CSFormat and the single StringMergeHelper. Because
 * of that, a result is always pushed to Lua before the function returns. Most of the byte
 * functions read raw string memory through SLuaDLL.lua_tolstring and never copy it into managed
 * strings.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Collections.Generic;
using LuaInterface;

unsafe public partial class LuaToCString {

	/// <summary>
	/// Installs every function below into the module table named "string", so each becomes a
	/// string.* function in Lua.
	/// </summary>
	public static void Register(IntPtr L) {
		using(LuaRgsHelper.RgsModule newtable = LuaRgsHelper.RgsM("string")) {
			LuaRgsHelper.FunctionX("splitn", splitn);
			LuaRgsHelper.FunctionX("filename", filename);
			LuaRgsHelper.FunctionX("head_of", head_of);
			LuaRgsHelper.FunctionX("tail_of", tail_of);
			LuaRgsHelper.FunctionX("bit", bit);
			LuaRgsHelper.FunctionX("pack", pack);
			LuaRgsHelper.FunctionX("unpack", unpack);
			LuaRgsHelper.FunctionX("merge", merge);
			LuaRgsHelper.FunctionX("buffer_concat", buffer_concat);
			LuaRgsHelper.FunctionX("replace", replace);
			LuaRgsHelper.FunctionX("CSFormat", CSFormat);

			LuaRgsHelper.FunctionX("Substring", Substring);
			LuaRgsHelper.FunctionX("Trim", Trim);
			LuaRgsHelper.FunctionX("Length", Length);
			LuaRgsHelper.FunctionX("ToByteArray", ToByteArray);
			LuaRgsHelper.FunctionX("ByteArrayToString", ByteArrayToString);
			LuaRgsHelper.FunctionX("ByteArrayToTable", ByteArrayToTable);

			// buffer_append is installed by hand rather than through FunctionX. The global
			// tostring is pushed just before the closure so that the closure can capture it.
			// rawset then stores the closure under "buffer_append" in the table three slots down.
			using(LuaToAddonMgr.GuardStack guard = LuaToAddonMgr.MakeGuard()){
				LuaDLL.lua_pushstring(L, "buffer_append");
				LuaDLL.lua_getglobal(L, "tostring");
				LuaRgsHelper.SafeCall.Push("buffer_append", buffer_append, 1);
				LuaDLL.lua_rawset(L, -3);
			}
		}
	}

	/// <summary>
	/// CSFormat reuses one cached object[] for each argument count from 4 to 13. Counts above 13
	/// get a fresh array on each call.
	/// </summary>
	const int cValidObjectCount = 13;
	static object[][] gStaticObject = null;
	static bool IsValidStaticString(int length) {
		return length <= cValidObjectCount;
	}
	static void FreeStaticObject(object[] s, int length) {
		for(int i = 0; i < length; i ++) {
			s[i] = null;
		}
	}
	/// <summary>
	/// Slot length-4 holds the array for that length, so the 10 slots cover lengths 4..13. For
	/// example, a length of 7 uses slot 3. The caller must only pass lengths of 4 or more, because
	/// the switch in CSFormat handles 1 to 3 itself.
	/// </summary>
	static object[] GetStaticObject(int length) {
		if(length > cValidObjectCount) {
			return null;
		}
		object[] o = null;
		if(gStaticObject == null) {
			gStaticObject = new object[cValidObjectCount - 3][];
		}
		o = gStaticObject[length - 4];
		if(o == null) {
			o = new object[length];
			gStaticObject[length - 4] = o;
		}
		return o;
	}

	/// <summary>
	/// Shared scratch space for buffer_concat whenever the total length fits in 4000 bytes. Larger
	/// results get their own array.
	/// </summary>
	const int gBufferCount = 4000;
	static byte[] buffer = new byte[gBufferCount];
	/// <summary>
	/// Appends arguments 2..n to the array part of the table in argument 1, starting at index #t+1
	/// and using raw sets. It returns nothing. Values that are not strings are stored as their
	/// tostring result.
	/// </summary>
	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	static int buffer_append(IntPtr L) {
		if(LuaDLL.lua_istable(L, 1) == 0) {
			LuaDLL.luaL_error(L, "bad table");
			return 0;
		}

		int i = LuaDLL.lua_objlen(L, 1);
		int n = LuaDLL.lua_gettop(L);
		for(int idx = 2; idx <= n; idx ++) {
			// lua_isstring is also true for numbers, so numbers are stored unchanged rather than
			// converted.
			if(LuaDLL.lua_isstring(L, idx)) {
				LuaDLL.lua_pushvalue(L, idx);
				LuaDLL.lua_rawseti(L, 1, ++ i);
			}
			else {
				int to_string_idx = LuaDLL.lua_upvalueindex(2);
				LuaDLL.lua_pushvalue(L, to_string_idx);
				LuaDLL.lua_pushvalue(L, idx);
				LuaDLL.lua_call(L, 1, 1);
				LuaDLL.lua_rawseti(L, 1, ++ i);
			}
		}

		return 0;
	}

	/// <summary>
	/// Joins the array entries of table 1 into one string in two passes. The first pass sums the
	/// lengths to choose a buffer, and the second copies the bytes. For example, {"ab","cde"} gives
	/// 5 bytes "abcde".
	/// </summary>
	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	static int buffer_concat(IntPtr L) {
		int L_size = 0;
		int n = LuaDLL.lua_objlen(L, 1);
		for(int i = 1; i <= n; i ++) {
			LuaDLL.lua_rawgeti(L, 1, i);
			int size = LuaDLL.lua_objlen(L, -1);
			L_size += size;
			LuaDLL.lua_pop(L, 1);
		}

		byte[] array;
		// The shared buffer may hold stale bytes past L_size, but only L_size bytes are pushed.
		if(L_size <= gBufferCount) {
			array = buffer;
		}
		else {
			array = new byte[L_size];
		}

		int idx = 0;
		for(int i = 1; i <= n; i ++) {
			LuaDLL.lua_rawgeti(L, 1, i);

			int size = 0;
			IntPtr str = LuaDLL.lua_tolstring(L, -1, out size);
			Marshal.Copy(str, array, idx, size);
			idx += size;

			LuaDLL.lua_pop(L, 1);
		}

		LuaDLL.lua_pushlstring(L, array, L_size);
		return 1;
	}

	/// <summary>
	/// Returns whether bit pos of the byte string is set. Bits count from 0, low bit first within
	/// each byte. An empty string or a position past the end gives false.
	/// </summary>
	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	static int bit(IntPtr L)
	{
		int len = 0;
		byte* array = SLuaDLL.lua_tolstring(L, 1, out len);
		if (len == 0)
		{
			LuaDLL.lua_pushboolean(L, false);
			return 1;
		}

		//第几位，默认从0开始
		int pos = (int)LuaDLL.lua_tonumber(L, 2);
		// Example: pos 10 gives index 1 and offset 2, which tests bit 2 of the second byte.
		int index = pos / 8;
		int offset = pos % 8;
		if (index >= len)
		{
			LuaDLL.lua_pushboolean(L, false);
		}
		else
		{
			int value = *(array + index);
			// Clearing the bit changes the value only if the bit was set.
			bool ret = value != (value & (~(1 << offset)));
			LuaDLL.lua_pushboolean(L, ret);
		}
		return 1;
	}


	/// <summary>
	/// Splits argument 1 on any byte found in argument 2 and returns at most n pieces as separate
	/// values. With n 2, "a,b,c" split on "," gives "a" and "b,c". An empty source returns no
	/// values, and an empty separator or n == 1 returns the source as it is.
	/// </summary>
	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	static int splitn(IntPtr L)
	{
		int len = 0;
		byte* p = SLuaDLL.lua_tolstring(L, 1, out len);
		if (len == 0)
		{
			return 0;
		}

		int combinLen = 0;
		byte* combin = SLuaDLL.lua_tolstring(L, 2, out combinLen);
		if (combinLen == 0)
		{
			LuaDLL.lua_pushvalue(L, 1);
			return 1;
		}

		// n defaults to 10 when missing or not positive. Values above 10 are reported as an error.
		int n = (int)LuaDLL.lua_tonumber(L, 3);
		if (n <= 0)
		{
			n = 10;
		}
		else
		{
			if (n > 10)
			{
				LuaDLL.luaL_error(L, "bad splitn count, must less than 10");
				return 0;
			}
			else if (n == 1)
			{
				LuaDLL.lua_pushvalue(L, 1);
				return 1;
			}
		}

		// c counts pieces, including the final piece pushed after the loop. i0 marks where the
		// current piece starts.
		int c = 1;
		int i0 = 0;
		int i = 0;
		if (combinLen > 1)
		{
			for (; i < len; i++)
			{
				byte B = *(p + i);
				bool find = false;
				for (int j = 0; j < combinLen; j++)
				{
					if (B == *(combin + j))
					{
						find = true;
						break;
					}
				}

				if (find)
				{
					SLuaDLL.lua_pushlstring(L, p + i0, i - i0);
					c++;
					i0 = i + 1;
					if (c >= n)
					{
						break;
					}
				}
			}
		}
		else
		{
			byte B = *combin;
			for (; i < len; i++)
			{
				if (*(p + i) == B)
				{
					SLuaDLL.lua_pushlstring(L, p + i0, i - i0);
					c++;
					i0 = i + 1;
					if (c >= n)
					{
						break;
					}
				}
			}
		}

		// The rest after the last split point is always pushed, so "a," gives "a" and an empty
		// string.
		SLuaDLL.lua_pushlstring(L, p + i0, len - i0);
		return c;
	}

	/// <summary>
	/// Returns the part after the last '/' or '\\'. A path with no separator comes back unchanged,
	/// and a path ending in a separator gives an empty string. An empty input gives nil.
	/// </summary>
	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	static int filename(IntPtr L) 
	{
		int len = 0;
		byte* p = SLuaDLL.lua_tolstring(L, 1, out len);
		if (len == 0)
		{
			LuaDLL.lua_pushnil(L);
			return 1;
		}

		// k walks back from the end. It stops just after a separator, or at p when none is found.
		byte* k = p + len;
		for (; k > p; k--)
		{
			int B = *(k - 1);
			if (B == '/' || B == '\\')
			{
				break;
			}
		}

		if (k == p)
		{
			LuaDLL.lua_pushvalue(L, 1);
		}
		else
		{
			SLuaDLL.lua_pushlstring(L, k, (int)(p + len - k));
		}
		return 1;
	}

	static bool compare(byte* dp, byte* sp, int c) {
		for(int i = 0; i < c; i ++) {
			if(*(dp + i) != *(sp + i)) {
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// True when string 1 starts with string 2, compared byte by byte. An empty prefix always
	/// matches.
	/// </summary>
	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	static int head_of(IntPtr L) {
		int l1 = 0;
		int l2 = 0;

		byte* s2 = SLuaDLL.lua_tolstring(L, 2, out l2);
		if(l2 == 0) {
			//算法：任何字符串都是以空字符串开头,真理存在,其他都是假的
			LuaDLL.lua_pushboolean(L, true);
			return 1;
		}

		byte* s1 = SLuaDLL.lua_tolstring(L, 1, out l1);
		if(l1 < l2) {
			LuaDLL.lua_pushboolean(L, false);
			return 1;
		}

		bool b = compare(s1, s2, l2);
		LuaDLL.lua_pushboolean(L, b);
		return 1;
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	static int tail_of(IntPtr L) {
		int l1 = 0;
		int l2 = 0;

		byte* s2 = SLuaDLL.lua_tolstring(L, 2, out l2);
		if(l2 == 0) {
			//算法：任何字符串都是以空字符串结尾,真理存在,其他都是假的
			LuaDLL.lua_pushboolean(L, true);
			return 1;
		}

		byte* s1 = SLuaDLL.lua_tolstring(L, 1, out l1);
		if(l1 < l2) {
			LuaDLL.lua_pushboolean(L, false);
			return 1;
		}
		// Moves s1 to the last l2 bytes so the same prefix compare checks the suffix.
		s1 = s1 + l1 - l2;

		bool b = compare(s1, s2, l2);
		LuaDLL.lua_pushboolean(L, b);
		return 1;
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	static int replace(IntPtr L) 
	{
		// Uses .NET Replace, so every occurrence of oldStr is replaced, not a pattern.
		string str  = LuaScriptMgr.GetString(L, 1);
		string oldStr  = LuaScriptMgr.GetString(L, 2);
		string newStr  = LuaScriptMgr.GetString(L, 3);

		str = str.Replace(oldStr,newStr);
		LuaRgsHelper.Put(str);
		return 1;
	}

	/// <summary>
	/// .NET Substring with zero-based start n and optional length n2. This differs from Lua's
	/// 1-based string.sub.
	/// </summary>
	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	static int Substring(IntPtr L) 
	{
		string str  = LuaRgsHelper.Get<string>(1);
		int n = LuaRgsHelper.Get<int>(2);

		if(LuaRgsHelper.IsArg(3))
		{
			int n2 = LuaRgsHelper.Get<int>(3);
			LuaRgsHelper.Put(str.Substring(n,n2));
		}
		else
		{
			LuaRgsHelper.Put(str.Substring(n));
		}
		return 1;
	}

	/// <summary>
	/// With a string argument 2, trims any of its characters from both ends. Otherwise it trims
	/// only spaces, not tabs or newlines.
	/// </summary>
	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	static int Trim(IntPtr L) 
	{
		string str  = LuaRgsHelper.Get<string>(1);
		if(LuaRgsHelper.IsArg(2))
		{
			LuaTypes tp = LuaDLL.lua_type(L, 2);

			if(tp == LuaTypes.LUA_TSTRING)
			{
				string s = LuaRgsHelper.Get<string>(2);
				str = str.Trim(s.ToCharArray());
				LuaRgsHelper.Put(str);
				return 1;
			}
		}
		str = str.Trim(new char[]{' '});
		LuaRgsHelper.Put(str);
		return 1;
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	static int Length(IntPtr L) 
	{
		// Counts UTF-16 chars of the .NET string, which for non-ASCII text is not the byte count
		// Lua's # gives.
		string str  = LuaRgsHelper.Get<string>(1);
		LuaRgsHelper.Put(str.Length);
		return 1;
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	static int ToByteArray(IntPtr L) 
	{
		string str  = LuaRgsHelper.Get<string>(1);
		// ToByteArray and ByteArrayToString convert through UTF-8 in both directions.
		byte[] array = Encoding.UTF8.GetBytes(str);
		LuaRgsHelper.Put(array);
		return 1;
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	static int ByteArrayToString(IntPtr L)
	{
		byte[] array  = LuaRgsHelper.Get<byte[]>(1);
		string str = Encoding.UTF8.GetString(array);
		LuaRgsHelper.Put(str);
		return 1;
	}

	/// <summary>
	/// Copies each byte into a new Lua array at 1-based indices. A nil array returns no values.
	/// </summary>
	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	static int ByteArrayToTable(IntPtr L) 
	{
		byte[] array  = LuaRgsHelper.Get<byte[]>(1);
		if(array == null) {
			return 0;
		}
		int length = array.Length;
		LuaDLL.lua_createtable(L, length, 0);
		for(int i = 0; i < length; i ++) {
			LuaRgsHelper.Put<byte>(array[i]);
			LuaDLL.lua_rawseti(L, -2, i + 1);
		}
		return 1;
	}

	/// <summary>
	/// Formats argument 1 with .NET string.Format, passing every later argument as a string, so
	/// "{0}" placeholders count from argument 2. With only argument 1, that string is pushed
	/// unformatted.
	/// </summary>
	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	static int CSFormat(IntPtr L) {
		int count = LuaDLL.lua_gettop(L);

		string s = LuaScriptMgr.GetString(L, 1);
		if(count > 1) {
			int i = count - 1;
			switch(i) {
				case 1: {
					LuaScriptMgr.Push(L, string.Format(s, LuaScriptMgr.GetString(L, 2)));
				}
				break;
				case 2: {
					LuaScriptMgr.Push(L, string.Format(s, LuaScriptMgr.GetString(L, 2), LuaScriptMgr.GetString(L, 3)));
				}
				break;
				case 3: {
					LuaScriptMgr.Push(L, string.Format(s, LuaScriptMgr.GetString(L, 2), LuaScriptMgr.GetString(L, 3), LuaScriptMgr.GetString(L, 4)));
				}
				break;
				// With 4 to 13 values, the cached array is filled, and it is cleared after
				// formatting so it keeps no references.
				default: {
					object[] os = null;
					bool b = IsValidStaticString(i);
					if(b) {
						os = GetStaticObject(i);
					}
					else {
						os = new object[i];
					}

					for(int j = 0; j < i; j ++) {
						os[j] = LuaScriptMgr.GetString(L, j + 2);
					}
					string t = string.Format(s, os);
					if(b) {
						FreeStaticObject(os, i);
					}
					LuaScriptMgr.Push(L, t);
				}
				break;
			}
		}
		else {
			LuaDLL.lua_pushstring(L, s);
		}
		return 1;
	}

	enum MergeArg {
		S,
		D,
		X,
		x,
	}

	static void mergeError(string err, int pos) {
		throw new Exception(string.Format("string.merge error {0} : {1}", pos, err));
	}

	static int merge_index(byte* p, int i, int c, out int idx) {
		idx = -1;
		for(int j = i; j < c; j ++) {
			var B = *(p + j);
			switch(B) {
				case (byte)'}': {
					int l = j - i;
					if(l <= 0) {
						mergeError("bad arg index", i);
						return c;
					}
					idx = LuaToMB.ParseInt(p + i, l);
					return j + 1;
				}
			}
		}
		mergeError("not match }", i);
		return c;
	}

	/// <summary>
	/// Parses a placeholder body after '{' as digits for the argument index, then an optional ':'
	/// with d/D, x or X and a width, up to '}'. For "{2:x4}" it sets argIdx 2, type x and size 4,
	/// and returns the position after '}'. Bad characters throw through mergeError.
	/// </summary>
	static int merge_arg(byte* p, int i, int c, out int argIdx, out MergeArg argType, out int argSize) {
		argIdx = -1;
		argType = MergeArg.S;
		argSize = 0;
		int j = 0;
		for(int k = i; k < c; k ++) {
			char B = (char)(*(p + k));
			switch(B) {
				case '}': {
					if(k == i) {
						mergeError("bad arg index", i);
						return c;
					}
					argIdx = j;
					return k + 1;
				}

				case ':': {
					if(k == i) {
						mergeError("bad arg index", i);
						return c;
					}
					k ++;
					if(k >= c) {
						mergeError("not match }", i);
						return c;
					}
					char ch = (char)(*(p + k ++));
					switch(ch) {
						case 'D':
						case 'd': {
							argType = MergeArg.D;
						}
						break;

						case 'X': {
							argType = MergeArg.X;
						}
						break;

						case 'x': {
							argType = MergeArg.x;
						}
						break;

						default: {
							mergeError("bad arg format", i);
							return c;
						}
					}

					int l = 0;
					for(; k < c; k ++) {
						B = (char)(*(p + k));
						switch(B) {
							case '}': {
								argSize = l;
								argIdx = j;
								return k + 1;
							}
						}

						if('0' <= B && B <= '9') {
							l = l * 10 + (B - '0');
						}
						else {
							mergeError("bad digit char of size", i);
						}
					}

					mergeError("not match }", i);
					return c;
				}
			}
			// Index digits build j in base 10, so "{12}" gives argument index 12.
			if('0' <= B && B <= '9') {
				j = j * 10 + (B - '0');
			}
			else {
				mergeError("bad digit char", i);
			}
		}

		mergeError("not match }", i);
		return c;
	}

	/// <summary>
	/// Byte builder for merge. Output goes first into the persistent cache page, then into extra
	/// native pages that are freed on each Dispose. The 32 bytes after the first page are scratch
	/// space for number-to-text conversion.
	/// </summary>
	class StringMergeHelper : IDisposable {
		const int pageSize = 4000;
		const int growSize = 32;

		/// <summary>
		/// pos and end bound the page being written, and size counts all bytes appended since
		/// Reset.
		/// </summary>
		byte* cache;
		byte* cache_p;
		byte* pos;
		byte* end;
		int size;
		List<IntPtr> pages = new List<IntPtr>(10);

		public StringMergeHelper() {
			cache = (byte*)Waste.NativeMemory.Alloc(pageSize + growSize, Waste.NativeMemoryType.StringMerge);
			cache_p = cache + pageSize;
		}

		~StringMergeHelper() {
			Dispose();
			if(cache != null) {
				Waste.NativeMemory.Free(cache);
				cache = null;
			}
		}

		/// <summary>
		/// Frees only the extra pages. The cache page survives so the one shared instance can be
		/// reused across merge calls, and only the finalizer frees it.
		/// </summary>
		public void Dispose() {
			int c = pages.Count;
			if(c == 0) {
				return;
			}
			for(int i = 0; i < c; i ++) {
				Waste.NativeMemory.Free(pages[i]);
			}
			pages.Clear();
		}

		public void Reset() {
			pos = cache;
			end = cache + pageSize;
			size = 0;
		}

		/// <summary>
		/// With a single page, the cache bytes are pushed directly. Otherwise the pages are joined
		/// into one temporary block: for size 9000 that is 4000 bytes from the cache, then 4000 and
		/// 1000 from the two extra pages.
		/// </summary>
		public void Build(IntPtr L) {
			int c = pages.Count;
			if(c == 0) {
				SLuaDLL.lua_pushlstring(L, cache, size);
				return;
			}

			byte* p = (byte*)Waste.NativeMemory.Alloc(size + 4, Waste.NativeMemoryType.StringMerge);
			byte* o = p;
			int left = size;
			Copy(o, cache, pageSize);
			o += pageSize;
			left -= pageSize;
			for(int i = 0; i < c; i ++) {
				IntPtr pageptr = pages[i];
				byte* q = (byte*)pageptr.ToPointer();
				int n = left < pageSize ? left : pageSize;
				Copy(o, q, n);
				o += n;
				left -= n;
			}
			SLuaDLL.lua_pushlstring(L, p, size);
			Waste.NativeMemory.Free(p);
		}

		private void CreateNewPage() {
			pos = (byte*)Waste.NativeMemory.Alloc(pageSize, Waste.NativeMemoryType.StringMerge);
			end = pos + pageSize;
			pages.Add(new IntPtr(pos));
		}

		private void Copy(byte* d, byte* s, int c) {
			for(int i = 0; i < c; i ++) {
				*(d + i) = *(s + i);
			}
		}

		/// <summary>
		/// Copies in chunks and opens a new page whenever the current one is full. A large append
		/// can therefore span several pages.
		/// </summary>
		public void Append(byte* p, int c) {
			while(c > 0) {
				int n = (int)(end - pos);
				if(n == 0) {
					CreateNewPage();
					n = pageSize;
				}
				if(n > c) {
					n = c;
				}
				Copy(pos, p, n);
				c -= n;
				p += n;
				pos += n;
				size += n;
			}
		}

		public void Append(byte ch) {
			if(pos >= end) {
				CreateNewPage();
			}
			*pos ++ = ch;
			size ++;
		}

		/// <summary>
		/// Writes one argument. S appends the raw string bytes. D and x/X convert the number to
		/// digits in the scratch area, filling backward from its end, then left-pad with '0' up to
		/// argSize.
		/// </summary>
		public void AppendArg(IntPtr L, int stackPos, MergeArg argType, int argSize) {
			switch(argType) {
				//算法：默认是s类型
				case MergeArg.S: {
					int strlen = 0;
					byte* str = SLuaDLL.lua_tolstring(L, stackPos, out strlen);
					if(strlen > 0) {
						Append(str, strlen);
					}
				}
				break;

				//算法：有符号十进制
				case MergeArg.D: {
					// An int needs at most 10 digits, so the 32 scratch bytes are enough.
					byte* p1 = cache_p + growSize;
					byte* p0 = p1;

					bool neg = false;
					int v = (int)LuaDLL.lua_tonumber(L, stackPos);
					if(v < 0) {
						v = -v;
						neg = true;
					}
					byte B;
					do {
						B = (byte)((byte)'0' + (v % 10));
						v = v / 10;
						*(-- p0) = B;
					}
					while(v > 0);

					//算法：补'-'负数符号
					if(neg) {
						// The sign goes out before the padding, and the width counts digits only,
						// so -5 with width 3 gives "-005".
						Append((byte)'-');
					}
					//算法：按照输出区域的宽度,用'0'填充
					int len = (int)(p1 - p0);
					for(; (argSize > len); -- argSize) {
						Append((byte)'0');
					}
					//算法：只输出有效字节
					Append(p0, len);
				}
				break;

				//算法：十六进制
				case MergeArg.X:
				case MergeArg.x: {
					//算法：小写字母算法:大写字母'A': 'a'
					byte C = (byte)((argType == MergeArg.X) ? (int)'A' : (int)'a');
					byte* p1 = cache_p + growSize;
					byte* p0 = p1;

					// Hex uses uint, so 255 with "x4" gives "00ff" and with "X4" gives "00FF".
					uint v = (uint)LuaDLL.lua_tonumber(L, stackPos);
					byte B;
					do {
						B = (byte)(v % 16);
						v = v / 16;
						if(B < 10) {
							B = (byte)('0' + B);
						}
						else {
							B = (byte)(C + B - 10);
						}
						*(-- p0) = B;
					}
					while(v > 0);

					//算法：按照输出区域的宽度,用'0'填充
					int len = (int)(p1 - p0);
					for(; (argSize > len); -- argSize) {
						Append((byte)'0');
					}
					//算法：只输出有效字节
					Append(p0, len);
				}
				break;
			}
		}
	}

	/// <summary>
	/// One shared builder, reset at the start of each merge and disposed at its end.
	/// </summary>
	static StringMergeHelper mergeTool = new StringMergeHelper();

	/// <summary>
	/// Expands "{N}", "{N:dW}" and "{N:xW}" placeholders with the arguments after the format. Index
	/// 0 is argument 2, or entry [1] when the only extra argument is a table. "{{" and "}}" stand
	/// for literal braces, and a placeholder whose argument is missing adds nothing.
	/// </summary>
	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	static int merge(IntPtr L)
	{
		/*
		算法："{}"是既定标识,与参数一起构成字符串布局结构,"}}" = "}","{{" = "{"
		算法：{0:d3} 有符号十进制数
		算法：{0:x6} 十六进制
		*/
		
		//算法：从栈上部开始计数到底部总的容量
		int c = LuaDLL.lua_gettop(L);
		//算法：参数个数为0
		if(c == 0) {
			return 0;
		}
		int i = 0;
		//算法：字符组成的字符串的总字节长度
		int j = 0;
		byte* p = SLuaDLL.lua_tolstring(L, 1, out j);
		i = 0;
		for(; (i < j); i ++) {
			byte B = *(p + i);
			//算法：寻找到'{'或'}'
			if((B == (byte)'{') || (B == (byte)'}')) {
				break;
			}
		}
		//算法：没有找到'{'或'}'
		if(i == j) {
			LuaDLL.lua_pushvalue(L, 1);
			return 1;
		}
		//算法：检查栈顶是inner-table
		bool paramtable = false;
		// A table is used for arguments only when it is the sole extra argument.
		if(c == 2) {
			//算法：栈上是内部表
			paramtable = LuaDLL.lua_type(L, 2) == LuaTypes.LUA_TTABLE;
		}

		StringMergeHelper tool = mergeTool;
		// Leaving the using block runs Dispose, which frees the extra pages after Build has pushed
		// the result.
		using(tool) {
			tool.Reset();
			// Copies the plain prefix before the first brace in one call.
			tool.Append(p, i);
			while(i < j) {
				var B = *(p + i ++);
				switch(B) {
					case (byte)'{': {
						if((i < j) && (*(p + i) == (byte)'{')) {
							i ++;		//算法：是逃出字符:"{{"不算"{"
						}
						else {
							int argIdx = -1;
							int argSize = 0;			//算法：大小
							MergeArg argType = MergeArg.S;
							i = merge_arg(p, i, j, out argIdx, out argType, out argSize);
							if(paramtable) {
								LuaDLL.lua_rawgeti(L, 2, argIdx + 1);
								tool.AppendArg(L, -1, argType, argSize);
								LuaDLL.lua_pop(L, 1);
							}
							else {
								// Placeholders that point past the last argument are skipped
								// silently.
								if(argIdx + 2 <= c) {
									tool.AppendArg(L, argIdx + 2, argType, argSize);
								}
							}

							continue;
						}
					}
					break;

					case (byte)'}': {
						if((i < j) && (*(p + i) == (byte)'}')) {
							i ++;		//算法:是逃出字符: "}}"不算"}"
						}
						else {
							// A lone '}' without a matching second '}' throws.
							mergeError("bad escape }", i);
						}
					}
					break;
				}

				// Reached for escaped braces and ordinary bytes, each appended once.
				tool.Append(B);
			}

			tool.Build(L);
		}
		return 1;
	}

	/// <summary>
	/// Reads decimal digits and returns the pointer past them, or 0 when there are none. At the end
	/// of a format it stops on the zero byte Lua places after every string.
	/// </summary>
	static byte* unpack_format_int(byte* pdata, ref int v) {
		int n = 0;
		while(true) {
			char ch = (char) (*pdata);
			if('0' <= ch && ch <= '9') {
				n = n * 10 + (ch - '0');
				pdata ++;
			}
			else {
				break;
			}
		}
		v = n;
		return pdata;
	}

	/// <summary>
	/// Copies c bytes from the data into p. Running short is reported as an error on
	/// LuaToAddonMgr.m_L, not on the calling state.
	/// </summary>
	static byte* unpack_load(byte* ptr, byte* end, void* p, int c) {
		if(end - ptr < c) {
			LuaDLL.luaL_error(LuaToAddonMgr.m_L, "unpack load overflow");
		}
		for(int i = 0; i < c; i ++) {
			*((byte*)p + i) = *(ptr + i);
		}
		return ptr + c;
	}

	static byte* unpack_push_string(byte* ptr, byte* end, int c) {
		IntPtr L = LuaToAddonMgr.m_L;
		if(end - ptr < c) {
			LuaDLL.luaL_error(L, "unpack push_string overflow");
		}
		SLuaDLL.lua_pushlstring(L, ptr, c);
		return ptr + c;
	}

	/// <summary>
	/// Copies c bytes of a value into the pack buffer, advancing ptr. Writing past end is reported
	/// as an error.
	/// </summary>
	static byte* pack_save(IntPtr L, byte* ptr, byte* end, void* p, int c) {
		if(end - ptr < c) {
			LuaDLL.luaL_error(L, "pack buffer overflow");
		}
		for(int i = 0; i < c; i ++) {
			*(ptr + i) = *((byte*)p + i);
		}
		return ptr + c;
	}

	static byte* pack_fill(IntPtr L, byte* ptr, byte* end, int c) {
		if(end - ptr < c) {
			LuaDLL.luaL_error(L, "pack buffer overflow");
		}
		for(int i = 0; i < c; i ++) {
			*((sbyte*)ptr + i) = 0;
		}
		return ptr + c;
	}
	/// <summary>
	/// Shared output buffer. A single pack result cannot exceed 64000 bytes.
	/// </summary>
	static byte[] pack_buffer = new byte[64000];

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	static int pack(IntPtr L) {
		fixed(byte* p = pack_buffer) {
			return pack_func(L, p);
		}
	}

	/*
	算法：格式串每个字母后可跟十进制数n: b/B h/H i/I 有/无符号 1/2/4 字节整数, f/d 4/8 字节浮点, 重复 n 次;
	s 为 2 字节长度加字节串, sN 为 N 字节定长串(补0); x/xN 为 N 个 0 字节; 小端
	*/
	const int cUnpackMax = 20;	//算法：C函数栈上保证的空位(LUA_MINSTACK)

	/// <summary>
	/// Byte width of each numeric format letter. Any other letter is reported as a bad format.
	/// </summary>
	static int pack_size(IntPtr L, char ch) {
		switch(ch) {
			case 'b': case 'B': return 1;
			case 'h': case 'H': return 2;
			case 'i': case 'I': case 'f': return 4;
			case 'd': return 8;
		}
		LuaDLL.luaL_error(L, "bad pack format " + ch);
		return 0;
	}

	/// <summary>
	/// Walks the format string, taking one Lua value per item from argument 2 upward, and pushes
	/// the packed bytes. pack("hs", 7, "ab") gives 07 00 02 00 'a' 'b'.
	/// </summary>
	static int pack_func(IntPtr L, byte* p) {
		int flen = 0;
		byte* f = SLuaDLL.lua_tolstring(L, 1, out flen);
		byte* fend = f + flen;
		byte* ptr = p;
		byte* end = p + pack_buffer.Length;
		int arg = 2;
		while(f < fend) {
			char ch = (char)(*f ++);
			int n = 0;
			f = unpack_format_int(f, ref n);
			// A plain 's' writes a 2-byte length, so strings of 65536 bytes or more get a wrapped
			// length. 's4' with "ab" writes 'a' 'b' 0 0, and longer strings are cut to 4 bytes.
			if(ch == 's') {
				int len = 0;
				byte* s = SLuaDLL.lua_tolstring(L, arg ++, out len);
				if(n == 0) {
					ushort l = (ushort)len;
					ptr = pack_save(L, ptr, end, &l, 2);
					ptr = pack_save(L, ptr, end, s, len);
				}
				else {
					int c = len < n ? len : n;
					ptr = pack_save(L, ptr, end, s, c);
					ptr = pack_fill(L, ptr, end, n - c);
				}
				continue;
			}
			if(ch == 'x') {
				ptr = pack_fill(L, ptr, end, n > 0 ? n : 1);
				continue;
			}
			int size = pack_size(L, ch);
			for(int k = n > 0 ? n : 1; k > 0; k --) {
				double v = LuaDLL.lua_tonumber(L, arg ++);
				float fv = (float)v;
				long lv = (long)v;
				// Integers are truncated through long and only the first size bytes are written,
				// which on a little-endian host are the low-order bytes.
				ptr = pack_save(L, ptr, end, ch == 'd' ? (void*)&v : ch == 'f' ? (void*)&fv : (void*)&lv, size);
			}
		}
		SLuaDLL.lua_pushlstring(L, p, (int)(ptr - p));
		return 1;
	}

	/// <summary>
	/// Reverses pack: it reads values in format order from string 2 and returns them as separate
	/// results. At most 20 values are returned, the stack room Lua guarantees a C function.
	/// </summary>
	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	static int unpack(IntPtr L) {
		int flen = 0;
		int len = 0;
		byte* f = SLuaDLL.lua_tolstring(L, 1, out flen);
		byte* ptr = SLuaDLL.lua_tolstring(L, 2, out len);
		byte* fend = f + flen;
		byte* end = ptr + len;
		int c = 0;
		while(f < fend) {
			char ch = (char)(*f ++);
			int n = 0;
			f = unpack_format_int(f, ref n);
			if(ch == 'x') {
				n = n > 0 ? n : 1;
				if(end - ptr < n) {
					LuaDLL.luaL_error(L, "unpack load overflow");
				}
				ptr += n;
				continue;
			}
			int size = ch == 's' ? 0 : pack_size(L, ch);
			// For 's' the count after the letter is a fixed width, not a repeat, so exactly one
			// string is read per 's'.
			for(int k = (n > 0 && ch != 's') ? n : 1; k > 0; k --) {
				if(++ c > cUnpackMax) {
					LuaDLL.luaL_error(L, "unpack too many values");
				}
				if(ch == 's') {
					if(n == 0) {
						ushort l = 0;
						ptr = unpack_load(ptr, end, &l, 2);
						ptr = unpack_push_string(ptr, end, l);
					}
					else {
						if(end - ptr < n) {
							LuaDLL.luaL_error(L, "unpack push_string overflow");
						}
						int j = 0;
						// Fixed-width strings end at their first zero byte, but all n bytes are
						// consumed.
						while(j < n && *(ptr + j) != 0) {
							j ++;
						}
						unpack_push_string(ptr, end, j);
						ptr += n;
					}
					continue;
				}
				long lv = 0;
				ptr = unpack_load(ptr, end, &lv, size);
				if(ch == 'd') {
					LuaDLL.lua_pushnumber(L, *(double*)&lv);
				}
				else if(ch == 'f') {
					LuaDLL.lua_pushnumber(L, *(float*)&lv);
				}
				else {
					// Lowercase letters are sign-extended by shifting the loaded bytes to the top
					// of the long and back. For 'h' with bytes FF FF, the shift is 48 and gives
					// -1, while 'H' gives 65535.
					int shift = 64 - size * 8;
					LuaDLL.lua_pushnumber(L, ch >= 'a' ? (lv << shift) >> shift : lv);
				}
			}
		}
		return c;
	}
}
