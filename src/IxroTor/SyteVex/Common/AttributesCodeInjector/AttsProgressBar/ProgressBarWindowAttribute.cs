/*
 * Runs the decorated method on a background task while a progress window is shown, and keeps the
 * calling thread's dispatcher pumping until the task ends. OnInvoke creates a ProgressBarItem and
 * puts it in argument 0. When ReturnTaskHandle is set it also puts the running task in argument 1.
 * It then starts the task, waits in WaitWithPumping, and closes the window in a finally block. At
 * build time, CompileTimeValidate rejects methods whose parameters don't fit these two slots.
 */
using System;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Threading;
using IxroTor.SyteVex.Common.AttributesCodeInjector.AttsUnity;
using IxroTor.SyteVex.Common.ProgressBarWindow;
using PostSharp.Aspects;
using PostSharp.Extensibility;

namespace IxroTor.SyteVex.Common.AttributesCodeInjector.AttsProgressBar
{

    [Serializable]
    [MulticastAttributeUsage(MulticastTargets.Method, TargetMemberAttributes = MulticastAttributes.Static | MulticastAttributes.Instance)]
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
    public class ProgressBarWindowAttribute : MethodInterceptionAspect
    {
        /// <summary>
        /// Filled only at run time by RuntimeInitialize, so it is not carried in the aspect's
        /// serialized state.
        /// </summary>
        [NonSerialized]
        private string _entireMethodName;

        public bool ReturnTaskHandle { set; get; }

        public bool ShowCancelButton { set; get; }

        public ProgressBarNumberEnum NumberType { set; get; }

        public ProgressBarWindowAttribute()
        {

        }

        public override void RuntimeInitialize(MethodBase method)
        {


            base.RuntimeInitialize(method);

            // For a method Save declared on Importer this gives "Importer.Save"; without a
            // declaring type it gives "UnKnownType.Save".
            _entireMethodName = method.DeclaringType != null ? method.DeclaringType.Name + "." + method.Name : "UnKnownType." + method.Name;

        }

        public override void OnInvoke(MethodInterceptionArgs args)
        {
            #region pre-implementation

            // Built on the calling thread before the task exists, so the window and the
            // DispatcherObject base belong to this thread's dispatcher.
            var pbWindow = new ProgressBarItem();

            // Started once the arguments below are replaced. The method body runs on a background
            // thread and must reach the window only through ProgressBarItem.
            var task = new Task(DoOnInvokeTask, args);

            // Whatever the caller passed in this slot is discarded; CompileTimeValidate guarantees
            // the slot has type ProgressBarItem.
            args.Arguments[0] = pbWindow;

            if (ReturnTaskHandle)
            {
                // Gives the method body a handle on the very task that is running it.
                args.Arguments[1] = task;
            }

            task.Start();

            #endregion

            try
            {
                // If the method threw, this rethrows it wrapped in an AggregateException from
                // task.Wait.
                WaitWithPumping(task);
            }
            finally
            {
                #region post-implementation

                // Runs once the task has finished, also when it failed and WaitWithPumping throws.
                pbWindow.CloseProgressBar(task);

                #endregion
            }
        }

        /// <summary>
        /// wait without blocking UI
        /// </summary>
        /// <param name="task"></param>
        public static void WaitWithPumping(Task task)
        {

            // Checked before the frame is pushed, so a null task never starts a nested loop.
            if (task == null)
            {
                throw new ArgumentNullException("task");
            }

            // PushFrame runs a nested message loop until Continue becomes false. The continuation
            // sets it when the task ends in any state, whether it finished, faulted or was
            // cancelled. Wait then returns at once or rethrows the task's failure.
            var nestedFrame = new DispatcherFrame();
            task.ContinueWith(_ => nestedFrame.Continue = false);
            Dispatcher.PushFrame(nestedFrame);
            task.Wait();
        }

        private static void DoOnInvokeTask(object param)
        {
            // The object is the MethodInterceptionArgs that OnInvoke passed to the Task
            // constructor.
            var argsDoOnInvokeTask = (MethodInterceptionArgs)param;
            // Invokes the intercepted method body with the replaced arguments, on the task's
            // thread.
            argsDoOnInvokeTask.Proceed();
        }

        public void OnException(Exception exception, MethodInterceptionArgs args)
        {
            // For example: "The Importer.Save threw the exception - Disk full ".
            var errorMessage = string.Format("The {0} threw the exception - {1} ", _entireMethodName, exception.Message);
            AttsUnityContainer.LogErrorUsingEnterpriseLogger(args, errorMessage);

            // if the exception is of type Exception, also write it to the console
            if (exception.GetType() == typeof(System.Exception))
            {
                // The exact-type comparison means derived exceptions such as
                // InvalidOperationException are logged but not printed.
                Console.WriteLine(errorMessage);
            }
        }

        public override bool CompileTimeValidate(MethodBase method)
        {

            // Throws InvalidOperationException on a bad signature, so the base validation is only
            // reached for valid methods.
            ValidateRequiredParametersExist(method);
            return base.CompileTimeValidate(method);
        }
        /// <summary>
        /// check that the parameter ProgressBarItem object exist in the method
        /// </summary>
        /// <param name="method"></param>
        private void ValidateRequiredParametersExist(MethodBase method)
        {
            var parameters = method.GetParameters();

            var pbWindowExist = false;
            var taskHandleExist = false;

            foreach (var parameterInfo in parameters)
            {
                // Matches on the simple type name, so any type named ProgressBarItem counts,
                // whatever its namespace.
                if (parameterInfo.ParameterType.Name.Equals("ProgressBarItem"))
                {
                    if (parameterInfo.Position != 0)
                    {
                        throw new InvalidOperationException(String.Format("The parameter type {0} MUST be at position 0 for method {1}", "ProgressBarItem", method.Name));
                    }

                    pbWindowExist = true;
                }


                // Only plain Task matches, because Task<T> has the name "Task`1". Without
                // ReturnTaskHandle, a Task parameter may sit anywhere.
                if (ReturnTaskHandle && parameterInfo.ParameterType.Name.Equals("Task"))
                {

                    if (parameterInfo.Position != 1)
                    {
                        throw new InvalidOperationException(String.Format("The parameter type {0} MUST be at position 1 for method {1}", "Task", method.Name));
                    }


                    taskHandleExist = true;
                }

            }

            if (!pbWindowExist)
                throw new InvalidOperationException(String.Format("At least on parameter MUST be of the type {0} and named pbWindow for method {1}", "ProgressBarItem", method.Name));


            if (ReturnTaskHandle && !taskHandleExist)
                throw new InvalidOperationException(String.Format("At least on parameter MUST be of the type {0} and named task for method {1}", "Task", method.Name));
        }


        /// <summary>
        /// item that wrap the progress bar window object
        /// </summary>
        public class ProgressBarItem : DispatcherObject
        {

            /// <summary>
            /// Set to null by DoCloseProgressBar once the window has been closed.
            /// </summary>
            private ProgressBarWindow.ProgressBarWindow _progressBarWindow;

            public ProgressBarItem()
            {
                _progressBarWindow = new ProgressBarWindow.ProgressBarWindow();

                // Showing the window here means it is already visible before the intercepted
                // method starts.
                _progressBarWindow.Show();

                _progressBarWindow.StartProgressBars = true;
            }

            ~ProgressBarItem()
            {


            }

            public void TestProgressBarAction(object param)
            {
                var pItem = (ProgressBarItem)param;


                // Makes 2000 steps, sleeping 10 ms after each. With integer percent, i = 500 gives
                // 25, and the last step (1999) gives 99, never 100.
                for (var i = 0; i < 2000; i++)
                {

                    var percentComplete = i * 100 / 2000;
                    pItem._progressBarWindow.HeaderTextOnGui(string.Format("Test File {0}", i));
                    pItem._progressBarWindow.ProgressBar1_MainDescriptionOnGui(string.Format("Populated: {0} of {1}.", i, 2000));

                    pItem._progressBarWindow.ProgressBar1_DetailDataOnGui(string.Format("Completed {0} %", percentComplete));

                    pItem._progressBarWindow.UpdatePercentCompleteForProgressBar1(percentComplete);

                    System.Threading.Thread.Sleep(10);
                }
            }

            public void SetProgressBarHeaderText(string header, int index, int filesCount)
            {
                // Uses integer division, so index 3 of 12 gives 25. A filesCount of 0 throws
                // DivideByZeroException.
                var percentComplete = index * 100 / filesCount;
                _progressBarWindow.HeaderTextOnGui(header);
                _progressBarWindow.ProgressBar1_MainDescriptionOnGui(string.Format("Populated: {0} of {1}.", index, filesCount));

                _progressBarWindow.ProgressBar1_DetailDataOnGui(string.Format("Completed {0} %", percentComplete));

                _progressBarWindow.UpdatePercentCompleteForProgressBar1(percentComplete);

                System.Threading.Thread.Sleep(1);
            }


            public void CloseProgressBar(Task param)
            {
                // On the owning thread it closes directly and logs any failure. Otherwise it
                // marshals the close through Invoke, which blocks until done; failures from that
                // path are not caught here.
                if (CheckAccess())
                {
                    try
                    {
                        DoCloseProgressBar();
                    }
                    catch (Exception exception)
                    {
                        var errorMessage = string.Format("The {0} threw the exception - {1} ", "CloseProgressBar", exception.Message);
                        // Uses this fixed namespace string as the key for looking up log
                        // categories.
                        AttsUnityContainer.LogErrorUsingEnterpriseLogger(errorMessage, "IxroTor.SyteVex.Common.AttributesCodeInjector.AttsProgressBar");
                    }
                }
                else
                {
                    Dispatcher.Invoke(DispatcherPriority.Normal, (Action)DoCloseProgressBar);
                }

            }

            private void DoCloseProgressBar()
            {
                // Calls StopThreads before Close.
                _progressBarWindow.StopThreads();
                _progressBarWindow.Close();
                _progressBarWindow = null;
            }
        }

    }
}
