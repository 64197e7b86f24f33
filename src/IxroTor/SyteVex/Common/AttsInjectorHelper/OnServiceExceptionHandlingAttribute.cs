/*
 * Handles exceptions from decorated WCF client calls. Every exception is written to the Windows
 * event log and the enterprise logger, and then its type picks the outcome. Communication errors
 * other than a missing endpoint, and timeouts, abort the target's communication object and are
 * swallowed. The exact base Exception type is rethrown, a missing endpoint shows a message box and
 * is rethrown, and any other type is swallowed.
 */
using System;
using System.Reflection;
using IxroTor.SyteVex.Common.AttributesCodeInjector.AttsUnity;
using IxroTor.SyteVex.Common.LogWinEvents;
using PostSharp.Aspects;
using PostSharp.Aspects.Advices;
using System.Security;
using System.ServiceModel;
using System.Windows;

namespace IxroTor.SyteVex.Common.AttsInjectorHelper
{
    [Serializable]
    public class OnServiceExceptionHandlingAttribute : OnExceptionAspect, IInstanceScopedAspect
    {
        [NonSerialized]
        private string _entireMethodName;

        /// <summary>
        /// Bound to the target's CommunicationObject property; IsRequired makes weaving fail if the
        /// class lacks it.
        /// </summary>
        [ImportMember("CommunicationObject", IsRequired = true, Order = ImportMemberOrder.AfterIntroductions)]
        public Property<ICommunicationObject> CommunicationObject;


        public override void RuntimeInitialize(MethodBase method)
        {
            base.RuntimeInitialize(method);

            _entireMethodName = method.DeclaringType != null
                ? method.DeclaringType.Name + "." + method.Name
                : "UnKnownType." + method.Name;
        }

        public override void OnException(MethodExecutionArgs args)
        {
            string exceptionMessage = string.Format("The {0} threw the exception - {1} ",
                _entireMethodName, args.Exception.Message);
            LogWinEventsHelper.LogErrorMessage(exceptionMessage);
            AttsUnityContainer.LogErrorUsingEnterpriseLogger(args, exceptionMessage);

            // The property may hold null, so each abort below is guarded.
            ICommunicationObject communicationObject = CommunicationObject.Get();

            // Subclasses count too, such as a faulted channel or a protocol error; a missing
            // endpoint has its own branch below.
            if (args.Exception is CommunicationException && args.Exception.GetType() != typeof(EndpointNotFoundException))
            {
                if (communicationObject != null) communicationObject.Abort();
            }
            else if (args.Exception is TimeoutException)
            {
                // TimeoutException does not derive from CommunicationException, so it needs its
                // own branch.
                if (communicationObject != null) communicationObject.Abort();
            }
            else if (args.Exception.GetType() == typeof(Exception))
            {
                args.FlowBehavior = FlowBehavior.RethrowException; //Add this if the exception is thrown by the operation above
                return;
            }
            else if (args.Exception.GetType() == typeof(EndpointNotFoundException))
            {
                // Blocks the calling thread until the user closes the box.
                MessageBox.Show("The ICL Service was not found!  Verify the ICLWebService is installed in the 'Services' collection.", "Service Exception",
                    MessageBoxButton.OK, MessageBoxImage.Error);
                args.FlowBehavior = FlowBehavior.RethrowException; //Add this if the exception is thrown by the operation above
                return;
            }

            // Reached from the two abort branches and by any unlisted type such as
            // ArgumentException, which is also swallowed.
            args.FlowBehavior = FlowBehavior.Continue;
        }

        public object CreateInstance(AdviceArgs adviceArgs)
        {
            return MemberwiseClone();
        }

        public void RuntimeInitializeInstance()
        {
        }
    }
}
