/*
 * Configures a task that defaults to StepImportTask and holds named steps. Each AddStep call adds
 * another IImportStep implementation whose StepName is set to the given name when StructureMap
 * builds it, and a null name is rejected at registration.
 */
using System;
using StructureMap;

namespace Prinerio.Storefront.Connector.Bootstrapper
{
    public class StepTaskRegistration : TaskRegistration
    {
        public StepTaskRegistration()
        {
            UseTask<StepImportTask>();
        }

        public void AddStep<TImpl>(string stepName) where TImpl : IImportStep
        {
            if (stepName == null)
            {
                throw new ArgumentNullException("stepName");
            }

            AddConfiguration(c => c.For<IImportStep>().Add<TImpl>().SetProperty(x => x.StepName = stepName));
        }
    }
}
