/*
 * Finds the methods, fields and properties of an object's class hierarchy that carry RpcAttribute,
 * RpcInvokerAttribute or RpcObjectAttribute, and wires them to an RpcManager. RpcTypeInfo scans a
 * type once, and GetRpcTypeInfo keeps the result in a static cache shared by every reflector.
 * RegisterRpcsFor then registers each marked method as a typed delegate through a RegisterRpc
 * overload resolved per method. It fills invoker members from GetRpcInvoker and recurses into
 * RpcObject members with a growing dotted name prefix. Objects implementing IAfterRegisterRpcs are
 * called back only after their own members and all nested objects are done.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Halfling.Network.Rpc {
	public partial class RpcReflector {
		private partial class RpcTypeInfo {
			public RpcTypeInfo(Type type) {
				_methods = new List<RpcMethodInfo>();
				_fields = new List<RpcFieldInfo>();
				_properties = new List<RpcPropertyInfo>();
				_invokerFields = new List<InvokerFieldInfo>();
				_invokerProperties = new List<InvokerPropertyInfo>();

				// These read-only views wrap the same lists that the loops below fill, so they
				// show the finished contents once the constructor returns.
				Methods = _methods.AsReadOnly();
				Fields = _fields.AsReadOnly();
				Properties = _properties.AsReadOnly();
				InvokerFields = _invokerFields.AsReadOnly();
				InvokerProperties = _invokerProperties.AsReadOnly();

				var typesToDig = new List<Type>();
				// Each class from the runtime type up to, but not including, object is collected.
				// Using DeclaredOnly per level means private members declared in base classes are
				// found, which a single GetMethods call on the derived type would not return.
				for (; type != typeof(object); type = type.BaseType) {
					typesToDig.Add(type);
				}

				foreach (var method in typesToDig.SelectMany(t => t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))) {
					// With inherit set to false, an override counts only if it carries
					// RpcAttribute itself. Its base declaration is checked separately at its own
					// level.
					var rpca = (RpcAttribute) Attribute.GetCustomAttribute(method, typeof(RpcAttribute), false);
					if (rpca != null) _methods.Add(new RpcMethodInfo(method, rpca));
				}

				foreach (var field in typesToDig.SelectMany(t => t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))) {
					var rpco = (RpcObjectAttribute) Attribute.GetCustomAttribute(field, typeof(RpcObjectAttribute));
					if (rpco != null) _fields.Add(new RpcFieldInfo(field, rpco));
					var rpci = (RpcInvokerAttribute) Attribute.GetCustomAttribute(field, typeof(RpcInvokerAttribute));
					if (rpci != null) _invokerFields.Add(new InvokerFieldInfo(field, rpci));
				}

				foreach (var property in typesToDig.SelectMany(t => t.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))) {
					// Properties are checked for both attributes independently, so one property
					// can be both a nested RPC object and an invoker target.
					var rpco = (RpcObjectAttribute) Attribute.GetCustomAttribute(property, typeof(RpcObjectAttribute), false);
					if (rpco != null) _properties.Add(new RpcPropertyInfo(property, rpco));
					var rpci = (RpcInvokerAttribute) Attribute.GetCustomAttribute(property, typeof(RpcInvokerAttribute), false);
					if (rpci != null) _invokerProperties.Add(new InvokerPropertyInfo(property, rpci));
				}
			}
		}

		private partial class RpcMethodInfo {
			public RpcMethodInfo(MethodInfo method, RpcAttribute rpca) {
				Method = method;
				RpcAttribute = rpca;
				// An Alias on the attribute replaces the method name as the registered RPC name.
				Name = rpca.Alias ?? method.Name;

				// The delegate type and its generic arguments are computed once here, so
				// registration only has to create and invoke.
				HandlerDelegateType = GetHandlerDelegateType(method, out Type[] genericArgTypes);
				// This resolves the RegisterRpc overload closed over the computed generic
				// arguments. Its parameter list must match, in order, the argument array built in
				// RegisterRpcsFor.
				RegisterRpcMethod = typeof(RpcManager).GetGenericMethod(nameof(RpcManager.RegisterRpc), BindingFlags.Instance | BindingFlags.Public, genericArgTypes, HandlerDelegateType, typeof(string), typeof(TransmitMode), typeof(byte), typeof(RpcAccessibility));
			}

			private static Type GetHandlerDelegateType(MethodInfo method, out Type[] genericArgTypes) {
				var returnType = method.ReturnType;
				var parameters = method.GetParameters();
				// A trailing RpcInfo parameter selects the Rpc delegate family and is left out of
				// the argument types. For example, void Send(int a, string b, RpcInfo info) gives
				// RpcAction<int, string>, while int Get(float x) gives Func<float, int>.
				bool rpcOnly = parameters.Length != 0 && parameters[parameters.Length - 1].ParameterType == typeof(RpcInfo);
				int nParams = rpcOnly ? parameters.Length - 1 : parameters.Length;
				var argTypes = new Type[nParams];
				for (int i = 0; i < nParams; i++) argTypes[i] = parameters[i].ParameterType;

				if (rpcOnly) {
					if (returnType == typeof(void)) return GetRpcActionDelegateType(argTypes, out genericArgTypes);
					return GetRpcFuncDelegateType(argTypes, returnType, out genericArgTypes);
				} else {
					if (returnType == typeof(void)) return GetActionDelegateType(argTypes, out genericArgTypes);
					return GetFuncDelegateType(argTypes, returnType, out genericArgTypes);
				}
			}
			private static Type GetRpcActionDelegateType(Type[] argTypes, out Type[] genericArgTypes) {
				// This is the same array as argTypes, not a copy. With zero arguments it is empty,
				// the delegate is the non-generic RpcAction, and RegisterRpc is looked up with no
				// generic arguments.
				genericArgTypes = argTypes;
				switch (argTypes.Length) {
					case 0: return typeof(RpcAction);
					case 1: return typeof(RpcAction<>).MakeGenericType(genericArgTypes);
					case 2: return typeof(RpcAction<,>).MakeGenericType(genericArgTypes);
					case 3: return typeof(RpcAction<,,>).MakeGenericType(genericArgTypes);
					case 4: return typeof(RpcAction<,,,>).MakeGenericType(genericArgTypes);
					case 5: return typeof(RpcAction<,,,,>).MakeGenericType(genericArgTypes);
					case 6: return typeof(RpcAction<,,,,,>).MakeGenericType(genericArgTypes);
					case 7: return typeof(RpcAction<,,,,,,>).MakeGenericType(genericArgTypes);
					case 8: return typeof(RpcAction<,,,,,,,>).MakeGenericType(genericArgTypes);
					case 9: return typeof(RpcAction<,,,,,,,,>).MakeGenericType(genericArgTypes);
					case 10: return typeof(RpcAction<,,,,,,,,,>).MakeGenericType(genericArgTypes);
					default: throw new InvalidOperationException(string.Format("Cannot create RpcAction for method with {0} parameters.", argTypes.Length));
				}
			}
			private static Type GetRpcFuncDelegateType(Type[] argTypes, Type returnType, out Type[] genericArgTypes) {
				// The return type is appended as the last generic argument, so Func-style types
				// get one more argument than there are parameters. For example, (int, string)
				// returning bool gives [int, string, bool].
				genericArgTypes = new Type[argTypes.Length + 1];
				argTypes.CopyTo(genericArgTypes, 0);
				genericArgTypes[argTypes.Length] = returnType;
				// Only zero to ten parameters, not counting RpcInfo, are supported. An eleventh
				// throws when the type is scanned, not when the RPC is called.
				switch (argTypes.Length) {
					case 0: return typeof(RpcFunc<>).MakeGenericType(genericArgTypes);
					case 1: return typeof(RpcFunc<,>).MakeGenericType(genericArgTypes);
					case 2: return typeof(RpcFunc<,,>).MakeGenericType(genericArgTypes);
					case 3: return typeof(RpcFunc<,,,>).MakeGenericType(genericArgTypes);
					case 4: return typeof(RpcFunc<,,,,>).MakeGenericType(genericArgTypes);
					case 5: return typeof(RpcFunc<,,,,,>).MakeGenericType(genericArgTypes);
					case 6: return typeof(RpcFunc<,,,,,,>).MakeGenericType(genericArgTypes);
					case 7: return typeof(RpcFunc<,,,,,,,>).MakeGenericType(genericArgTypes);
					case 8: return typeof(RpcFunc<,,,,,,,,>).MakeGenericType(genericArgTypes);
					case 9: return typeof(RpcFunc<,,,,,,,,,>).MakeGenericType(genericArgTypes);
					case 10: return typeof(RpcFunc<,,,,,,,,,,>).MakeGenericType(genericArgTypes);
					default: throw new InvalidOperationException(string.Format("Cannot create RpcFunc for method with {0} parameters.", argTypes.Length));
				}
			}
			private static Type GetActionDelegateType(Type[] argTypes, out Type[] genericArgTypes) {
				genericArgTypes = argTypes;
				switch (argTypes.Length) {
					case 0: return typeof(Action);
					case 1: return typeof(Action<>).MakeGenericType(genericArgTypes);
					case 2: return typeof(Action<,>).MakeGenericType(genericArgTypes);
					case 3: return typeof(Action<,,>).MakeGenericType(genericArgTypes);
					case 4: return typeof(Action<,,,>).MakeGenericType(genericArgTypes);
					case 5: return typeof(Action<,,,,>).MakeGenericType(genericArgTypes);
					case 6: return typeof(Action<,,,,,>).MakeGenericType(genericArgTypes);
					case 7: return typeof(Action<,,,,,,>).MakeGenericType(genericArgTypes);
					case 8: return typeof(Action<,,,,,,,>).MakeGenericType(genericArgTypes);
					case 9: return typeof(Action<,,,,,,,,>).MakeGenericType(genericArgTypes);
					case 10: return typeof(Action<,,,,,,,,,>).MakeGenericType(genericArgTypes);
					default: throw new InvalidOperationException(string.Format("Cannot create Action for method with {0} parameters.", argTypes.Length));
				}
			}
			private static Type GetFuncDelegateType(Type[] argTypes, Type returnType, out Type[] genericArgTypes) {
				genericArgTypes = new Type[argTypes.Length + 1];
				argTypes.CopyTo(genericArgTypes, 0);
				genericArgTypes[argTypes.Length] = returnType;
				switch (argTypes.Length) {
					case 0: return typeof(Func<>).MakeGenericType(genericArgTypes);
					case 1: return typeof(Func<,>).MakeGenericType(genericArgTypes);
					case 2: return typeof(Func<,,>).MakeGenericType(genericArgTypes);
					case 3: return typeof(Func<,,,>).MakeGenericType(genericArgTypes);
					case 4: return typeof(Func<,,,,>).MakeGenericType(genericArgTypes);
					case 5: return typeof(Func<,,,,,>).MakeGenericType(genericArgTypes);
					case 6: return typeof(Func<,,,,,,>).MakeGenericType(genericArgTypes);
					case 7: return typeof(Func<,,,,,,,>).MakeGenericType(genericArgTypes);
					case 8: return typeof(Func<,,,,,,,,>).MakeGenericType(genericArgTypes);
					case 9: return typeof(Func<,,,,,,,,,>).MakeGenericType(genericArgTypes);
					case 10: return typeof(Func<,,,,,,,,,,>).MakeGenericType(genericArgTypes);
					default: throw new InvalidOperationException(string.Format("Cannot create Func for method with {0} parameters.", argTypes.Length));
				}
			}
		}

		private partial class RpcFieldInfo {
			public RpcFieldInfo(FieldInfo field, RpcObjectAttribute rpcoa) {
				Field = field;
				// Prefix falls back to the field name. RegisterRpcsFor appends a dot to it when
				// naming the nested object's RPCs.
				Prefix = rpcoa.Prefix ?? field.Name;
			}
		}

		private partial class RpcPropertyInfo {
			public RpcPropertyInfo(PropertyInfo property, RpcObjectAttribute rpcoa) {
				Property = property;
				Prefix = rpcoa.Prefix ?? property.Name;
			}
		}

		private partial class InvokerFieldInfo {
			public InvokerFieldInfo(FieldInfo field, RpcInvokerAttribute rpcia) {
				Field = field;
				// The invoker's RPC name comes only from the attribute. There is no fallback to
				// the member name.
				RpcName = rpcia.RpcName;
			}
		}

		private partial class InvokerPropertyInfo {
			public InvokerPropertyInfo(PropertyInfo property, RpcInvokerAttribute rpcia) {
				Property = property;
				RpcName = rpcia.RpcName;
			}
		}

		static RpcReflector() {
			// The cache lives for the whole process and is keyed by exact runtime type, so each
			// distinct subclass is scanned once.
			_rpcTypeInfos = new Dictionary<Type, RpcTypeInfo>();
		}

		public RpcReflector(RpcManager manager) {
			if (manager == null) throw new ArgumentNullException(nameof(manager));
			Manager = manager;
		}

		/// <summary>
		/// Registration happens during construction, so by the time this constructor returns, obj's
		/// RPCs and invoker members are already bound.
		/// </summary>
		public RpcReflector(RpcManager manager, object obj) : this(manager) {
			if (obj == null) throw new ArgumentNullException(nameof(obj));
			RegisterRpcsFor(obj);
		}

		/// <summary>
		/// This builds its own RpcManager from the given messenger, channel and serializer, and
		/// passes the remaining options through unchanged.
		/// </summary>
		public RpcReflector(Messenger messenger, IChannel channel, Serialization.Binary.BinarySerializer serializer, bool isServer, MessengerID? ownerID = null, AliasSize aliasSize = AliasSize.None)
			: this(new RpcManager(messenger, channel, serializer, isServer, ownerID, aliasSize)) {
		}

		public RpcReflector(Messenger messenger, IChannel channel, Serialization.Binary.BinarySerializer serializer, bool isServer, object obj, MessengerID? ownerID = null, AliasSize aliasSize = AliasSize.None)
			: this(new RpcManager(messenger, channel, serializer, isServer, ownerID, aliasSize), obj) {
		}

		public void RegisterRpcsFor(object obj, string methodNamePrefix = null) {
			var type = obj.GetType();
			var rpcti = GetRpcTypeInfo(type);

			foreach (var method in rpcti.Methods) {
				// The prefix is concatenated directly, and nested calls pass prefixes that end in
				// a dot. For example, a method Send on an object held in a field with Prefix
				// "Chat" registers as "Chat.Send", and one level deeper under "Room" as
				// "Chat.Room.Send".
				var methodName = methodNamePrefix != null ? (methodNamePrefix + method.Name) : method.Name;
				// The delegate is bound to obj as its target. Because the delegate type was
				// derived from this method's signature, private and non-public methods bind as
				// well.
				Delegate @delegate = Delegate.CreateDelegate(method.HandlerDelegateType, obj, method.Method);
				// Arguments are passed in the order of the parameter list used to resolve
				// RegisterRpcMethod: delegate, name, mode, stream index, accessibility.
				method.RegisterRpcMethod.Invoke(Manager, new object[] { @delegate, methodName, method.RpcAttribute.Mode, method.RpcAttribute.StreamIndex, method.RpcAttribute.Accessibility });
			}

			// Invoker members are filled after this object's methods are registered, so the
			// manager already knows those names when GetRpcInvoker runs. The same prefix is
			// applied so that names resolve within the same nesting level.
			foreach (var invokerField in rpcti.InvokerFields) {
				var rpcName = methodNamePrefix != null ? (methodNamePrefix + invokerField.RpcName) : invokerField.RpcName;
				var @delegate = Manager.GetRpcInvoker(rpcName);
				// The field's type must accept the object GetRpcInvoker returns, otherwise
				// reflection's SetValue throws.
				invokerField.Field.SetValue(obj, @delegate);
			}

			foreach (var invokerProperty in rpcti.InvokerProperties) {
				var rpcName = methodNamePrefix != null ? (methodNamePrefix + invokerProperty.RpcName) : invokerProperty.RpcName;
				var @delegate = Manager.GetRpcInvoker(rpcName);
				invokerProperty.Property.SetValue(obj, @delegate, null);
			}

			foreach (var field in rpcti.Fields) {
				var target = field.Field.GetValue(obj);
				// RpcObject members must be assigned before registration. When this throws, the
				// methods and invokers of obj and any earlier nested members remain registered on
				// the manager.
				if (target == null) throw new InvalidOperationException($"The field '{field.Field.Name}' was marked as RpcObject but is null.");
				var prefix = methodNamePrefix != null ? (methodNamePrefix + field.Prefix + ".") : (field.Prefix + ".");
				// The nested object is scanned by its own runtime type, and the prefix accumulates
				// with each level.
				RegisterRpcsFor(target, prefix);
			}

			foreach (var property in rpcti.Properties) {
				var target = property.Property.GetValue(obj);
				if (target == null) throw new InvalidOperationException($"The property '{property.Property.Name}' was marked as RpcObject but is null.");
				var prefix = methodNamePrefix != null ? (methodNamePrefix + property.Prefix + ".") : (property.Prefix + ".");
				RegisterRpcsFor(target, prefix);
			}

			// This runs after all nested RpcObject members are registered, so a nested object's
			// callback fires before its parent's.
			if (obj is IAfterRegisterRpcs aarr) aarr.AfterRegisterRpcs(this);
		}

		private static RpcTypeInfo GetRpcTypeInfo(Type type) {
			// The lock guards the shared static dictionary. Because the scan runs inside the lock,
			// concurrent first requests for the same type build only one RpcTypeInfo.
			lock (_rpcTypeInfos) {
				if (!_rpcTypeInfos.TryGetValue(type, out RpcTypeInfo rpcti))
					_rpcTypeInfos.Add(type, rpcti = new RpcTypeInfo(type));
				return rpcti;
			}
		}
	}
}
