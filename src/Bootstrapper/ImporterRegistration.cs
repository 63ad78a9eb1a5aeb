/*
 * Collects, for one import module, the container configuration actions for its importer and an
 * ordered list of task registrations. Nothing is applied to a container here. The actions are
 * stored and handed out through GetRegistrations and GetTaskRegistrations for a consumer to run.
 * Each Add*Task method creates a registration, appends it, then passes it to the caller's callback
 * to fill in.
 */
using System;
using System.Collections.Generic;

namespace Prinerio.Storefront.Connector.Bootstrapper
{
    public class ImporterRegistration
    {
        /// <summary>
        /// Kept in call order, so anything built from this list in order sees the tasks in the
        /// order they were added.
        /// </summary>
        private readonly ICollection<IRegisterable> _taskRegistrations = new List<IRegisterable>();
        private readonly ICollection<Action<StructureMap.ConfigurationExpression>> _registrations = new List<Action<StructureMap.ConfigurationExpression>>();

        public ImporterRegistration()
        {
            // Default importer. A later UseImporter call appends another For<IImporter>().Use
            // action, and if the actions are applied in list order, that later default replaces
            // this one.
            UseImporter<DefaultImporter>();
        }

        public void UseImporter<TImpl>() where TImpl : IImporter
        {
            AddConfiguration(c => c.For<IImporter>().Use<TImpl>());
        }

        public void AddConfiguration(Action<StructureMap.ConfigurationExpression> configurationAction)
        {
            if (configurationAction == null)
            {
                throw new ArgumentNullException("configurationAction");
            }

            _registrations.Add(configurationAction);
        }

        public void AddTask(Action<TaskRegistration> taskRegistrationAction)
        {
            if (taskRegistrationAction == null)
            {
                throw new ArgumentNullException("taskRegistrationAction");
            }

            var registration = new TaskRegistration();
            // Appended before the callback runs, so the registration is listed even when the
            // callback configures only part of it.
            _taskRegistrations.Add(registration);
            
            taskRegistrationAction.Invoke(registration);
        }

        public void AddMultiLanguagePipelineTask<TSource, TTarget>(Action<PipelineTaskRegistration<TSource, TTarget>> taskRegistrationAction)
        {
            AddPipelineTask<TSource, TTarget>(t =>
            {
                // Runs after PipelineTaskRegistration's constructor has chosen PipelineImportTask
                // and before the caller's callback, so the caller's own calls come after this one.
                t.UseTask<MultiLanguagePipelineImportTask<TSource, TTarget>>();
                taskRegistrationAction.Invoke(t);
            });
        }

        public void AddPipelineTask<TSource, TTarget>(Action<PipelineTaskRegistration<TSource, TTarget>> taskRegistrationAction)
        {
            var registration = new PipelineTaskRegistration<TSource, TTarget>();
            _taskRegistrations.Add(registration);

            taskRegistrationAction.Invoke(registration);
        }

        public void AddStepTask(Action<StepTaskRegistration> taskRegistrationAction)
        {
            if (taskRegistrationAction == null)
            {
                throw new ArgumentNullException("taskRegistrationAction");
            }

            var registration = new StepTaskRegistration();
            _taskRegistrations.Add(registration);

            taskRegistrationAction.Invoke(registration);
        }

        public IEnumerable<Action<StructureMap.ConfigurationExpression>> GetRegistrations()
        {
            // Returns the live list, not a copy, so actions added after this call are still seen
            // by whoever enumerates it later.
            return _registrations;
        }
        
        public IEnumerable<IRegisterable> GetTaskRegistrations()
        {
            return _taskRegistrations;
        }
    }
}
