using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Remoting;

namespace ErrorReporting {
    public static class ExceptionExtensions {
        public static bool IsIgnorableException(Exception exception) => exception is OperationCanceledException || exception is ServiceNotFoundException || ((exception as AggregateException)?.InnerExceptions.Any(inner => inner is ServiceNotFoundException) ?? false);

        public static IEnumerable<Exception> EnumerateInnerExceptions(this Exception exception) {
            var current = exception;
            while (current != null) {
                var aggregate = current as AggregateException;
                if (aggregate != null && aggregate.InnerExceptions.Count > 1) {
                    yield return current;
                    foreach (var inner in aggregate.InnerExceptions)
                        foreach (var nested in inner.EnumerateInnerExceptions())
                            yield return nested;
                    yield break;
                }
                var next = current.InnerException;
                yield return current;
                current = next;
            }
        }

        static readonly Type[] WrapperExceptionTypes = new[] { typeof(TargetInvocationException), typeof(AggregateException) };

        public static Exception FirstNonIgnorableException(this Exception exception) => exception.EnumerateInnerExceptions().FirstOrDefault(h => !WrapperExceptionTypes.Any(v => v == h.GetType())) ?? exception;

        [Obfuscation(ApplyToMembers = false)]
        const string STACK_WITH_FRAME_INFO = nameof(STACK_WITH_FRAME_INFO);

        static Type[] SimpleValueTypes = { typeof(Enum), typeof(string), typeof(decimal), typeof(DateTime), typeof(DateTimeOffset), typeof(TimeSpan), typeof(Guid) };
        
        public static List<Dictionary<string, string>> ToPropertyDictionaries(this Exception exception) {
            var baseProperties = typeof(Exception).GetTypeInfo().GetProperties(BindingFlags.Public | BindingFlags.Instance);
            return exception.EnumerateInnerExceptions().Select(h => {
                var properties = h.GetType().GetTypeInfo().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                    .Where(p => p.CanRead)
                    .Where(p => !baseProperties.Any(j => j.Name == p.Name))
                    .Where(p => p.PropertyType.GetTypeInfo().IsPrimitive || SimpleValueTypes.Contains(p.PropertyType));

                var dictionary = new Dictionary<string, string>();
                foreach (var property in properties) {
                    try {
                        var v = property.GetValue(h);
                        if (v != null)
                            dictionary[property.Name] = v.ToString();
                    } catch (Exception) { }
                }
                return dictionary;
            }).ToList();
        }
        public static List<Dictionary<string, string>> ToDataDictionaries(this Exception exception) => exception.EnumerateInnerExceptions().Select(h => {
            var dictionary = new Dictionary<string, string>();

            foreach (var exKey in h.Data.Keys) {
                try {
                    var key = exKey.ToString();
                    if (key == aka.Messages2.Ej() || exKey.GetType() == typeof(object))
                        continue;

                    var value = h.Data[exKey];
                    if (value != null)
                        dictionary[key] = value.ToString();
                }
                catch { }
            }

            return dictionary;
        }).ToList();

        static string[] FormatStackTrace(this System.Diagnostics.StackTrace stackTrace) {
            var result = new List<string>();
            try {
                var frames = stackTrace.GetFrames();
                if (frames != null)
                    foreach (var trace in frames) result.Add(FormatStackFrame(trace));
            }
            catch { }

            if (!result.Any())
                return new[] { aka.Messages2.EI() };

            return result.ToArray();
        }
        public static string FormatStackFrame(this System.Diagnostics.StackFrame frame) {
            try {
                var method = frame.GetMethod();

                var arr = new Func<string>[] {
                    // Method signature
                    ()=>(method?.ToString()),
                    // Module path
                    ()=>(method?.Module.FullyQualifiedName),
                    // Reflected type
                    ()=>(method?.ReflectedType?.FullName),
                    // Declaring type
                    ()=>(method?.DeclaringType?.FullName),
                    // Return type
                    ()=>(method is MethodInfo ? ((MethodInfo)method).ReturnType?.FullName : typeof(void).FullName),
                    // Method name
                    ()=>(method?.Name),
                    // Generic arguments
                    ()=>(string.Join(aka.Messages2.i(), (method?.GetGenericArgumentsSafe()??new Type[]{}).Select(s=>s.FullName))),
                    // Parameters
                    ()=>(string.Join(aka.Messages2.i(), (method?.GetParameters()??new System.Reflection.ParameterInfo[]{}).Select(s=>s.ParameterType.FullName))),
                    // FileName
                    ()=>(frame.GetFileName()),
                    // FileLineNumber
                    ()=>(frame.GetFileLineNumber().ToString(CultureInfo.InvariantCulture)),
                    // ILOffset
                    ()=>(frame.GetILOffset().ToString(CultureInfo.InvariantCulture)),
                    // NativeOffset
                    ()=>(frame.GetNativeOffset().ToString(CultureInfo.InvariantCulture)),
                    // GetMetadataToken
                    ()=>(method?.MetadataToken.ToString(CultureInfo.InvariantCulture)),
                };

                return string.Join(aka.Messages2.cV(), EvaluateSafely(arr));
            }
            catch (Exception ex) { return aka.Messages2.Ei() + ex.Message; }

        }
        static Type[] GetGenericArgumentsSafe(this MethodBase method) {
            if (method == null || !method.IsGenericMethod)
                return new Type[0];
            try {
                return method.GetGenericArguments();
            }
            catch { return new Type[0]; }
        }
        static IEnumerable<string> EvaluateSafely(params Func<string>[] funcs) {
            for (int i = 0; i < funcs.Length; i++) {
                var func = funcs[i];
                string v = null;
                try {
                    v = func()?.Replace('|', ' ');
                } catch { }
                yield return string.IsNullOrWhiteSpace(v) ? aka.Messages2.Jk() : v;
            }
        }
        public static string[] ExpandStackTraces(System.Diagnostics.StackTrace stackTrace) {
            System.Diagnostics.StackTrace[] traces = null;
            try {
                var sfields = typeof(System.Diagnostics.StackTrace).GetField(aka.Messages2.EJ(), BindingFlags.NonPublic | BindingFlags.Instance);
                traces = (System.Diagnostics.StackTrace[])sfields?.GetValue(stackTrace);
            }
            catch { }
            if (traces == null || traces.Length == 0)
                traces = new[] { stackTrace };
            var result = traces.SelectMany(FormatStackTrace);

            return result.ToArray();
        }
        public static string[] GetCachedStackTrace(this Exception exception) {
            if (exception.Data.Contains(aka.Messages2.Ej()))
                return JsonConvert.DeserializeObject<string[]>((string)exception.Data[aka.Messages2.Ej()]);

            var stackTrace = new System.Diagnostics.StackTrace(exception, fNeedFileInfo: true);
            var result = ExpandStackTraces(stackTrace);
            exception.Data[aka.Messages2.Ej()] = JsonConvert.SerializeObject(result);
            return result;
        }
    }
}
