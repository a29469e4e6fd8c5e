<?php
/**
 * Prints the toolset's configuration as one JSON object, read from config.ini beside this
 * script. Its keys are the field names of Configuration.
 *
 * Usage: php -f generate-config.php gen_conf
 */
if (isset($argv[1]) && $argv[1] == 'gen_conf')
{
    echo json_encode(parse_ini_file(__DIR__ . '/config.ini'));
}
