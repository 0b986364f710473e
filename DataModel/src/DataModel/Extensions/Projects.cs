using Utilities.Collections;
using DataModel.Data.DataFiles;
using DataModel.Data.DataFiles.Datasets;
using DataModel.Data.DataFiles.Variables;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace DataModel.Extensions
{
    /// <summary>
    /// Extensions for projects and other collections.
    /// </summary>
    public static class Projects
    {
        /// <summary>
        /// Retrieves all of the variables from all datasets in the project.
        /// </summary>
        /// <param name="Project">Project to search.</param>
        /// <returns>All variables contained in the project.</returns>
        public static IEnumerable<Variable> AllVariables(this Project Project)
        {
            // Hidden datasets are included, and each one is expanded through the dataset
            // AllVariables, so the same ordering rules apply.
            return Project.Datasets.Concat(Project.HiddenDatasets).SelectMany(d => d.AllVariables());
        }


        /// <summary>
        /// Retrieves all the datasets in the project.
        /// </summary>
        /// <param name="Project">Project to retrieve datasets from.</param>
        /// <returns>Enumerable collection of datasets.</returns>
        public static IEnumerable<Dataset> AllDatasets(this Project Project)
        {
            // The list is built now, so later changes to the project's collections do not show up
            // in the result.
            return Project.Datasets.Concat(Project.HiddenDatasets).ToList();
        }
    }
}
