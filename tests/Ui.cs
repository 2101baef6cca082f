using System;
using System.Reflection;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RALRARIX.ISKNStudio.Tests
{
	/// <summary>Runs form code on an STA thread of its own, and reaches the forms' private members.</summary>
	public static class Ui
	{
		private static readonly System.Collections.Concurrent.BlockingCollection<Action> _work = new System.Collections.Concurrent.BlockingCollection<Action>();

		/// <summary>
		/// Mono's WinForms keeps thread-bound state (the synchronization context's control among it), so every form of
		/// the tests runs on this one STA thread, as the program's forms run on its main thread.
		/// </summary>
		static Ui()
		{
			Thread thread = new Thread(() =>
			{
				// As Application.Run does for the program's own thread, so that BackgroundWorker events come back here.
				SynchronizationContext.SetSynchronizationContext(new System.Windows.Forms.WindowsFormsSynchronizationContext());
				foreach (Action action in _work.GetConsumingEnumerable()) action();
			});
			thread.IsBackground = true;
			thread.SetApartmentState(ApartmentState.STA);
			thread.Start();
		}

		public static void Run(Action action)
		{
			Exception error = null;
			using (ManualResetEventSlim done = new ManualResetEventSlim())
			{
				_work.Add(() =>
				{
					try { action(); }
					catch (Exception e) { error = e; }
					finally { done.Set(); }
				});
				done.Wait();
			}
			if (error != null) throw new Exception(error.Message, error);
		}

		public static T Field<T>(object owner, string name)
		{
			return (T)FindField(owner.GetType(), name).GetValue(owner);
		}

		public static void SetField(object owner, string name, object value)
		{
			FindField(owner.GetType(), name).SetValue(owner, value);
		}

		public static object Call(object owner, string name, params object[] args)
		{
			for (Type t = owner.GetType(); t != null; t = t.BaseType)
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (m.Name == name && m.GetParameters().Length == args.Length)
					{
						try { return m.Invoke(owner, args); }
						catch (TargetInvocationException e) { throw e.InnerException; }
					}
			throw new MissingMethodException(owner.GetType().Name, name);
		}

		private static FieldInfo FindField(Type type, string name)
		{
			for (Type t = type; t != null; t = t.BaseType)
			{
				FieldInfo f = t.GetField(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
				if (f != null) return f;
			}
			throw new MissingFieldException(type.Name, name);
		}
	}
}
