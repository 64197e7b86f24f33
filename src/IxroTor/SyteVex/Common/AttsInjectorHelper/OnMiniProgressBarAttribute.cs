/*
 * Shows a progress window while a decorated method runs and hides it when the method exits. The
 * window lives on one static background STA thread running a WPF dispatcher. The first
 * RuntimeInitialize starts that thread and waits until the window exists. Each target instance
 * receives the shared window through its imported MiniProgressBar property in
 * RuntimeInitializeInstance, and OnEntry and OnExit work through that property. Exceptions are
 * logged and then either turned into a configured return value or swallowed.
 */
using System;
using System.Reflection;
using System.Threading;
using System.Windows.Threading;
using IxroTor.SyteVex.Common.AttributesCodeInjector;
using IxroTor.SyteVex.Common.AttributesCodeInjector.AttsUnity;
using IxroTor.SyteVex.Common.ProgressBarInterface;
using PostSharp.Aspects;
using PostSharp.Aspects.Advices;

namespace IxroTor.SyteVex.Common.AttsInjectorHelper
{
    [Serializable]
    public class OnMiniProgressBarAttribute : OnMethodBoundaryAspect, IInstanceScopedAspect
    {
        [NonSerialized]
        private string _entireMethodName;

        readonly bool _returnValue;
        readonly Type _valueType;
        readonly object _valueToReturn;
        [ImportMember("MiniProgressBar", IsRequired = true, Order = ImportMemberOrder.AfterIntroductions)]
        public Property<IMiniProgressBar> MiniProgressBar;

        [NonSerialized]
        private static Thread _threadedUiMiniProgressBar;
        /// <summary>
        /// Static like the UI thread that creates it, so every decorated method gets that window.
        /// </summary>
        [NonSerialized]
        private static IMiniProgressBar _miniProgressBar;

        readonly string _headerText;
        readonly Type _typeToCreate;

        /// <summary>
        /// typeToCreate must implement IMiniProgressBar and have a public parameterless constructor
        /// for Activator.CreateInstance.
        /// </summary>
        public OnMiniProgressBarAttribute(string headerText, Type typeToCreate)
        {
            _headerText = headerText;
            _typeToCreate = typeToCreate;
        }

        public OnMiniProgressBarAttribute(string headerText, Type typeToCreate, bool returnValue, Type valueType, object valueToReturn)
            : this(headerText, typeToCreate)
        {
            _returnValue = returnValue;
            _valueType = valueType;
            _valueToReturn = valueToReturn;
        }

        public override void RuntimeInitialize(MethodBase method)
        {
            base.RuntimeInitialize(method);
            _entireMethodName = method.DeclaringType != null ? method.DeclaringType.Name + "." + method.Name : "UnKnownType." + method.Name;

            // Because the thread is created once, only the first initialized attribute's
            // typeToCreate is used; later attributes share that window even if they name another
            // type.
            if (_threadedUiMiniProgressBar == null)
            {
                CreateUiThreadedMiniProgressBar();
            }
        }

        private void CreateUiThreadedMiniProgressBar()
        {
            _threadedUiMiniProgressBar = new Thread(() =>
            {
                _miniProgressBar = (IMiniProgressBar)Activator.CreateInstance(_typeToCreate);
                _miniProgressBar.HideWindow();

                // Runs the message loop that keeps the window alive; the thread ends when the
                // dispatcher shuts down, or with the process, since it is a background thread.
                Dispatcher.Run();
            });

            _threadedUiMiniProgressBar.IsBackground = true;
            // WPF windows need an STA thread, and the apartment state must be set before Start.
            _threadedUiMiniProgressBar.SetApartmentState(ApartmentState.STA);
            _threadedUiMiniProgressBar.Start();

            // Blocks until the UI thread has assigned the window, so RuntimeInitializeInstance
            // never reads a null field.
            while (_miniProgressBar == null)
            {
                Thread.Sleep(10);
                Thread.SpinWait(50);
            }
        }

        public override void OnEntry(MethodExecutionArgs args)
        {
            MiniProgressBar.Get().ShowWindow();
            // The header text is set again on each entry, so methods sharing the window each show
            // their own header.
            MiniProgressBar.Get().SetHeaderText(_headerText);
        }

        public override void OnExit(MethodExecutionArgs args)
        {
            MiniProgressBar.Get().HideWindow();
        }

        public override void OnException(MethodExecutionArgs args)
        {
            base.OnException(args);

            string exceptionMessage = string.Format("The {0} threw the exception - {1} ",
                _entireMethodName, args.Exception.Message);
            AttsUnityContainer.LogErrorUsingEnterpriseLogger(args, exceptionMessage);

            if (args.Exception.GetType() == typeof(Exception))
            {
                Console.WriteLine(exceptionMessage);
            }

            if (_returnValue)
            {
                args.ReturnValue = Convert.ChangeType(_valueToReturn, _valueType);
                // Swallows the exception so the caller receives the converted value.
                args.FlowBehavior = FlowBehavior.Return;
            }
            else
            {
                // Continue also swallows the exception, so the caller sees a normal return.
                args.FlowBehavior = FlowBehavior.Continue;
            }
        }

        public object CreateInstance(AdviceArgs adviceArgs)
        {
            return MemberwiseClone();
        }

        public void RuntimeInitializeInstance()
        {
            MiniProgressBar.Set(_miniProgressBar);
        }
    }
}
