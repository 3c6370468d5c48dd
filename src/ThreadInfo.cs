/*
 * Mutable holder for per-thread job details: a machine name, a job type, a module name and an
 * untyped OS value, set through the constructors or properties without any validation.
 */
namespace RalriNia.GatewayAgent.GatewayAgentLIB
{
    public class ThreadInfo
    {
        private string m_Machine;
        private string m_JobType;
        private object m_OS;
        private string m_ModuleName;

        public ThreadInfo(string machine, string jobtype)
        {
            m_Machine = machine;
            m_JobType = jobtype;
        }

        /// <summary>
        /// JobType, ModuleName and OS stay null until they are assigned through their properties.
        /// </summary>
        public ThreadInfo(string machine)
        {
            m_Machine = machine;
        }

        public string Machine
        {
            get { return m_Machine; }
            set { m_Machine = value; }
        }

        public string ModuleName
        {
            get { return m_ModuleName; }
            set { m_ModuleName = value; }
        }

        public object OS
        {
            get { return m_OS; }
            set { m_OS = value; }
        }

        public string JobType
        {
            get { return m_JobType; }
            set { m_JobType = value; }
        }
    }
}
