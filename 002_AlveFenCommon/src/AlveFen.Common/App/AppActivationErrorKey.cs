
/*
 * Enumerates the keys for activation error outcomes, from none and unknown through key, evaluation
 * and activation-count cases.
 */
namespace AlveFen.Common.App {
  public enum AppActivationErrorKey {
    none,
    unknown,
    service,
    activation,
    evaluation,
    registry_permission,
    invalid_private_key,
    unknown_private_key,
    invalid_licensekey,
    unknown_license_key,
    invalid_identification_key,
    invalid_random_key,
    evaluation_time_elapsed,
    activation_count_elapsed,
  }
}
